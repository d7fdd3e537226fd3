/*
 * Per-symbol trading settings: identity and description, read-only flag, dates, lot limits and
 * step, margin settings, client brokerage settings and DPR/IPR. clsBrokerageCalc reads only Symbol
 * and the three brokerage fields, where a client brokerage type of 'L' or 'P' picks the mode
 * directly and 'D' defers to EffectiveBrokerage. Every setter only assigns when the value differs
 * and raises no notification.
 */
using System;

namespace WELTEVIA.APP.DataHolder
{
    public class clsSpotSymbolHolder
    {
        private uint _symId;
        private string _sym;
        private string _desc;
        private bool _ro;
        private short _vd;
        private string _ed;
        /// <summary>
        /// Backs EffectiveDate, which is a single char code rather than a date.
        /// </summary>
        private char _dapp;
        private short _mls;
        /// <summary>
        /// Backs IncDec.
        /// </summary>
        private Double _inc;
        private Double _mlo;
        private Double _mp;
        private char _ma;
        private char _mt;
        private Double _mv;
        private char _bt;
        private Double _bv;
        private char _ba;
        private Double _dpr;
        private Double _ipr;

		public uint SymbolID
		{
			get
			{
				return _symId;
			}
			set
			{
				if (_symId != value)
				{
					_symId = value;
				} 
			}
		}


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


		public string Desc
		{
			get
			{
				return _desc;
			}
			set
			{
				if (_desc != value)
				{
					_desc = value;
				} 
			}
		}


		/// <summary>
		/// Plain flag; this class does not enforce it on the other setters.
		/// </summary>
		public bool ReadOnly
		{
			get
			{
				return _ro;
			}
			set
			{
				if (_ro != value)
				{
					_ro = value;
				} 
			}
		}


		public short ValueDate
		{
			get
			{
				return _vd;
			}
			set
			{
				if (_vd != value)
				{
					_vd = value;
				} 
			}
		}


		public string ExpireDate
		{
			get
			{
				return _ed;
			}
			set
			{
				if (_ed != value)
				{
					_ed = value;
				} 
			}
		}


		/// <summary>
		/// A char code, backed by _dapp.
		/// </summary>
		public char EffectiveDate
		{
			get
			{
				return _dapp;
			}
			set
			{
				if (_dapp != value)
				{
					_dapp = value;
				} 
			}
		}


		/// <summary>
		/// A short, so at most 32767.
		/// </summary>
		public short MaxLotSize
		{
			get
			{
				return _mls;
			}
			set
			{
				if (_mls != value)
				{
					_mls = value;
				} 
			}
		}


		public Double IncDec
		{
			get
			{
				return _inc;
			}
			set
			{
				if (_inc != value)
				{
					_inc = value;
				} 
			}
		}


		public Double MarginLot
		{
			get
			{
				return _mlo;
			}
			set
			{
				if (_mlo != value)
				{
					_mlo = value;
				} 
			}
		}


		public Double MarginPercent
		{
			get
			{
				return _mp;
			}
			set
			{
				if (_mp != value)
				{
					_mp = value;
				} 
			}
		}


		public char EffectiveMargin
		{
			get
			{
				return _ma;
			}
			set
			{
				if (_ma != value)
				{
					_ma = value;
				} 
			}
		}


		public char MarginTypeOfClient
		{
			get
			{
				return _mt;
			}
			set
			{
				if (_mt != value)
				{
					_mt = value;
				} 
			}
		}


		public Double MarginValueOfClient
		{
			get
			{
				return _mv;
			}
			set
			{
				if (_mv != value)
				{
					_mv = value;
				} 
			}
		}


		/// <summary>
		/// In clsBrokerageCalc, 'L' means lot, 'P' means percent and 'D' falls back to
		/// EffectiveBrokerage; any other value yields zero brokerage.
		/// </summary>
		public char BrokerageTypeOfClient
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


		/// <summary>
		/// Added to the Amount of the chosen brokerage row in both the lot and percent cases.
		/// </summary>
		public Double BrokerageValueOfClient
		{
			get
			{
				return _bv;
			}
			set
			{
				if (_bv != value)
				{
					_bv = value;
				} 
			}
		}


		/// <summary>
		/// Only consulted when BrokerageTypeOfClient is 'D'.
		/// </summary>
		public char EffectiveBrokerage
		{
			get
			{
				return _ba;
			}
			set
			{
				if (_ba != value)
				{
					_ba = value;
				} 
			}
		}


		public Double DPR
		{
			get
			{
				return _dpr;
			}
			set
			{
				if (_dpr != value)
				{
					_dpr = value;
				} 
			}
		}


		public Double IPR
		{
			get
			{
				return _ipr;
			}
			set
			{
				if (_ipr != value)
				{
					_ipr = value;
				} 
			}
		}

}
}
