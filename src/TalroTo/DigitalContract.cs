/*
 * Holds one contract record as eight settable values, each property reading and writing its own
 * private field with no checks or conversion.
 */
using System;

namespace TalroTo
{
    public class DigitalContract
    {
        /// <summary>
        /// Until assigned, the string fields stay null, the numeric fields stay zero, and _ContDate
        /// stays DateTime.MinValue.
        /// </summary>
        private string _Clientcode;
        private string _Exchange;
        private string _BookType;
        private Int32 _Settle;
        private Double _Contract;
        private DateTime _ContDate;
        private int _Product;
        private string _ProdDescription;

        public string Clientcode { get => _Clientcode; set => _Clientcode = value; }
        public string Exchange { get => _Exchange; set => _Exchange = value; }
        public string BookType { get => _BookType; set => _BookType = value; }
        /// <summary>
        /// Int32 and int are the same type, so Settle passes the value through unchanged.
        /// </summary>
        public int Settle { get => _Settle; set => _Settle = value; }
        public double Contract { get => _Contract; set => _Contract = value; }
        public DateTime ContDate { get => _ContDate; set => _ContDate = value; }
        public int Product { get => _Product; set => _Product = value; }
        public string ProdDescription { get => _ProdDescription; set => _ProdDescription = value; }
    }
}
