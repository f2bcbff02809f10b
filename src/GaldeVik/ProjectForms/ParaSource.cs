/*
 * Where a new project takes its parameters from: the connected drive, the standard parameter file
 * or a parameter file the user picks.
 */
namespace GaldeVik.ProjectForms
{
    public enum ParaSource
    {
        fromServo,
        fromStandardFile,
        fromTheFile
    }
}
