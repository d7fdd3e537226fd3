/*
 * Works out buy and sell brokerage for a symbol from the shared clsStatic.lstBrokerage rows plus
 * the symbol's own client value, with a label of "Lot", "Percent", "Default" or empty. The mode
 * comes from the symbol: client type 'L', or 'D' with effective 'L', gives lot mode, and likewise
 * 'P' gives percent mode. Only rows whose StartDate falls on or before today by MySystemTime
 * count, and the latest such row wins.
 */
using WELTEVIA.APP.Classes;
using System;
using System.Linq;

namespace WELTEVIA.APP.DataOperation
{
    class clsBrokerageCalc
    {
        public static void GetBrokerageDisplay(DataHolder.clsSpotSymbolHolder objSymbol, out double buyBrokarage, out double sellBrokarage, out string strBorkType)
        {
            char cEffectiveBrokerage = objSymbol.EffectiveBrokerage;
            double _value = 0;
            // Outputs stay zero and the label empty when neither mode applies or, in percent mode,
            // no row qualifies.
            sellBrokarage = buyBrokarage = 0;
            strBorkType = "";
            if (((cEffectiveBrokerage == 'L' && objSymbol.BrokerageTypeOfClient == 'D') ||
                   (objSymbol.BrokerageTypeOfClient == 'L')))
            {
                // Dates compare by day only. Example: client value 2, buy rows of 5 dated earlier
                // and 9 dated later than today; the later row is excluded, so buy is 2 + 5 = 7.
                var _objBrokerageRows = (from c in clsStatic.lstBrokerage
                                  where (c.Symbol == objSymbol.Symbol) && c.TradeType == 'B'
                                   && (c.BrokerageType == 'L') && c.StartDate.Date <= MySystemTime.DateTime.Date
                                  orderby c.StartDate descending
                                  select c);
                if (_objBrokerageRows.Count() > 0)
                {
                    // The rows are sorted newest first, so the loop takes the first row and stops.
                    foreach (var _objBrokerage in _objBrokerageRows)
                    {
                        buyBrokarage = _value = objSymbol.BrokerageValueOfClient + _objBrokerage.Amount;
                        strBorkType = "Lot";
                        break;
                    }
                }
                else
                {
                    strBorkType = "Default";
                    _value = 0;
                }
                // The sell lookup runs last, so its result decides the label: a buy match with no
                // sell row leaves buy set but the label "Default" and sell at 0.
                _objBrokerageRows = (from c in clsStatic.lstBrokerage
                              where (c.Symbol == objSymbol.Symbol) && (c.TradeType == 'S')
                               && (c.BrokerageType == 'L') && c.StartDate.Date <= MySystemTime.DateTime.Date
                              orderby c.StartDate descending
                              select c);
                if (_objBrokerageRows.Count() > 0)
                {
                    foreach (var _objBrokerage in _objBrokerageRows)
                    {
                        _value = objSymbol.BrokerageValueOfClient + _objBrokerage.Amount;
                        sellBrokarage = _value;
                        strBorkType = "Lot";
                        break;
                    }
                }
                else
                {
                    strBorkType = "Default";
                    _value = 0;
                }
            }
            else if (((cEffectiveBrokerage == 'P' && objSymbol.BrokerageTypeOfClient == 'D') ||
                   (objSymbol.BrokerageTypeOfClient == 'P')))
            {
                // Trade type is not filtered, so one row sets both sides.
                var _objBrokerageRows = (from c in clsStatic.lstBrokerage
                                  where (c.Symbol == objSymbol.Symbol)
                                   && (c.BrokerageType == 'P') && c.StartDate.Date <= MySystemTime.DateTime.Date
                                  orderby c.StartDate descending
                                  select c);
                if (_objBrokerageRows.Count() > 0)
                {
                    foreach (var _objBrokerage in _objBrokerageRows)
                    {
                        _value = _objBrokerage.Amount + objSymbol.BrokerageValueOfClient;
                        strBorkType = "Percent";
                        break;
                    }
                }
            }
            // Only percent mode copies one value to both sides; lot mode has already set each side
            // separately.
            if (strBorkType == "Percent")
            {
                sellBrokarage = buyBrokarage = _value;
            }
        }
    }
}
