/*
 * Describes how a symbol is traded in lots from a start date: lot size and price quotation, each
 * with a unit string. Setters only assign when the value differs and raise no notification.
 */
using System;

namespace WELTEVIA.APP.DataHolder
{
    public class clsLotDescription
    {
        private string _sym;
        private DateTime _sd;
        /// <summary>
        /// Short fields cap LotSize and PriceQuo at 32767.
        /// </summary>
        private short _ls;
        private string _lsu;
        private short _pq;
        private string _pqu;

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


		public DateTime StartDate
		{
			get
			{
				return _sd;
			}
			set
			{
				if (_sd != value)
				{
					_sd = value;
				} 
			}
		}


		public short LotSize
		{
			get
			{
				return _ls;
			}
			set
			{
				if (_ls != value)
				{
					_ls = value;
				} 
			}
		}


		public string LotSizeUnit
		{
			get
			{
				return _lsu;
			}
			set
			{
				if (_lsu != value)
				{
					_lsu = value;
				} 
			}
		}


		public short PriceQuo
		{
			get
			{
				return _pq;
			}
			set
			{
				if (_pq != value)
				{
					_pq = value;
				} 
			}
		}


		public string PriceQuoUnit
		{
			get
			{
				return _pqu;
			}
			set
			{
				if (_pqu != value)
				{
					_pqu = value;
				} 
			}
		}
    }
}
