/*
 * What the new-project wizard asks of each of its pages: whether the page's input is complete, so
 * the wizard may leave it forward or finish.
 */
namespace GaldeVik.ProjectForms
{
    public interface NewPrjInterface
    {
        /// <summary>
        /// True when the page may be left forward; a page that says no tells the user why.
        /// </summary>
        bool HasFinished();
    }
}
