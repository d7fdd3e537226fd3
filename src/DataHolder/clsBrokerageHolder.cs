/*
 * One dated brokerage rate row for a symbol, filtered by clsBrokerageCalc on Symbol, TradeType,
 * BrokerageType and StartDate. Setters assign only on change and raise no notification.
 */
using System;

namespace WELTEVIA.APP.DataHolder
{
    public class clsBrokerageHolder
    {
        /// <summary>
        /// Starts as 'P' unless set; the lot lookup needs 'B' or 'S', while the percent lookup
        /// ignores this field.
        /// </summary>
        private char _tt = 'P';
        private string _sym;
        private char _bt;
        private DateTime _date;
        private double _amt;

		public string Symbol
		{
			get
			{
				return _sym;
			}
			set
			{
				if (_sym != value)
				{
					_sym = value;
				} 
			}
		}


		/// <summary>
		/// clsBrokerageCalc matches 'L' for lot rows and 'P' for percent rows.
		/// </summary>
		public char BrokerageType
		{
			get
			{
				return _bt;
			}
			set
			{
				if (_bt != value)
				{
					_bt = value;
				} 
			}
		}


		    public char TradeType
		{
			get
			{
				return _tt;
			}
			set
			{
				if (_tt != value)
				{
					_tt = value;
				} 
			}
		}


		public DateTime StartDate
		{
			get
			{
				return _date;
			}
			set
			{
				if (_date != value)
				{
					_date = value;
				} 
			}
		}


		public double Amount
		{
			get
			{
				return _amt;
			}
			set
			{
				if (_amt != value)
				{
					_amt = value;
				} 
			}
		}
} 
}
