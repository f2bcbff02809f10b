/*
 * Holds the text of the latest alarm and notifies bound views through PropertyChanged whenever it
 * is set.
 */
using System.ComponentModel;

namespace GaldeVik.Protocol.ErrorCtrl
{
    public class ErrorStatus : INotifyPropertyChanged
    {
        private string errorCode = "";

        public string ErrorCode
        {
            get { return errorCode; }
            set
            {
                errorCode = value;
                // Raised on every set, even when the value is unchanged.
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ErrorCode"));
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
