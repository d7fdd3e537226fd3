/*
 * Carries one symbol's trading session for a day as a bindable object: symbol, day number, whether
 * it has started, and start and end times. Each setter compares the new value with its field; only
 * when they differ does it store the value and raise PropertyChanged with that property's name, so
 * listeners get one notification per real change. No rule links the fields: StartTime may come
 * after EndTime, and nothing here sets IsStarted from the times.
 */
using System;
using System.ComponentModel;

namespace WELTEVIA.APP.DataHolder
{
    public class clsSymbolTradingSessionHolder : INotifyPropertyChanged
    {
        #region Variables

        private string _sym;
        /// <summary>
        /// Unlike the string Day in the binder class, this is a short, and no range is checked, so
        /// any short value is accepted.
        /// </summary>
        private short _day;
        private bool _isStarted;
        /// <summary>
        /// Both times hold DateTime's default value until they are set.
        /// </summary>
        private DateTime _st, _et;

        #endregion

        #region Properties 

        public string Symbol
        {
            get { return _sym; }
            set
            {
                if (_sym != value)
                {
                    _sym = value;
                    onPropertyChanged(this, "Symbol");
                }
            }
        }
        public short Day
        {
            get { return _day; }
            set
            {
                if (_day != value)
                {
                    _day = value;
                    onPropertyChanged(this, "Day");
                }
            }
        }
        public bool IsStarted
        {
            get { return _isStarted; }
            set
            {
                if (_isStarted != value)
                {
                    _isStarted = value;
                    onPropertyChanged(this, "IsStarted");
                }
            }
        }
        public DateTime StartTime
        {
            get { return _st; }
            set
            {
                // DateTime equality compares ticks only, so a new value that differs only in Kind
                // is not stored and raises no event.
                if (_st != value)
                {
                    _st = value;
                    onPropertyChanged(this, "StartTime");
                }
            }
        }
        public DateTime EndTime
        {
            get { return _et; }
            set
            {
                if (_et != value)
                {
                    _et = value;
                    onPropertyChanged(this, "EndTime");
                }
            }
        }
        #endregion


        #region EventHandler 

        public event PropertyChangedEventHandler PropertyChanged;

        private void onPropertyChanged(object sender, string propertyName)
        {
            if (PropertyChanged != null)
            {
                // The sender is this object; each literal passed in must match its property's
                // name, so renaming a property means changing its string too.
                PropertyChanged(sender, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
