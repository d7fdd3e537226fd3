/*
 * Holds a day label and a value as strings for data binding. Each setter stores a different value
 * and then raises PropertyChanged with the property's name. Assigning a string equal by content
 * raises nothing.
 */
using System;

namespace WELTEVIA.APP.DataHolder
{
   internal class clsSymbolTradingSessionBinder : System.ComponentModel.INotifyPropertyChanged
    {
        #region Variables 

        private string _day;
        private string _value;

        #endregion

        #region Properties 

        public string Day
        {
            get { return _day; }
            set
            {
                // Strings compare by content here, so assigning an equal string, or null over
                // null, leaves the field unchanged and sends no event.
                if (_day != value)
                {
                    _day = value;
                    onPropertyChanged(this, "Day");
                }
            }
        }
        /// <summary>
        /// Backed by _value; the name "Value" sent with the event must stay in step with this
        /// property's name.
        /// </summary>
        public string Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    onPropertyChanged(this, "Value");
                }
            }
        }
        #endregion


        #region EventHandler 

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void onPropertyChanged(object sender, string propertyName)
        {
            // With no subscribers the event field is null, so nothing is raised; bound views
            // refresh only when the name passed matches the property.
            if (PropertyChanged != null)
            {
                PropertyChanged(sender, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
