/*
 * Serializable detail records that repeat the four detail shapes of JournalBookData.cs member for
 * member, each adding an int IsDc, with no logic of their own.
 */
using System;

namespace SELROTEC.ACSystem.Fxn.Util
{
    [Serializable]
    public class JournalBookCompositDepartmentDetailData
    {
        public int SeqJour { get; set; }
        public string CDDep { get; set; }
        public string NMDep { get; set; }
        public decimal AmntNet { get; set; }
        public int IsInpGross { get; set; }
        public decimal AmntGross { get; set; }
        public int PosDisp { get; set; }
        public int IsNetCmtx { get; set; }
        /// <summary>
        /// IsDc is the only member these classes add over their JournalBook*DetailData
        /// counterparts, so converting from those classes leaves it at 0 unless it is set
        /// separately.
        /// </summary>
        public int IsDc { get; set; }
    }

    [Serializable]
    public class JournalBookCompositDraftDetailData
    {
        public int SeqJour { get; set; }
        public int SeqDraft { get; set; }
        public decimal AmntDraft { get; set; }
        public string DraftNo { get; set; }
        public decimal YmdDraft { get; set; }
        public int IsDc { get; set; }
    }

    [Serializable]
    public class JournalBookCompositDensaiDetailData
    {
        public int SeqJour { get; set; }
        public int SeqDensai { get; set; }
        public decimal AmntDensai { get; set; }
        public string DensaiNo { get; set; }
        public decimal YmdDensai { get; set; }
        public int IsDc { get; set; }
    }

    [Serializable]
    public class JournalBookCompositPlanDetailData
    {
        public int SeqJour { get; set; }
        public decimal DuePayDate { get; set; }
        public decimal PaymentAmnt { get; set; }
        public int IsDc { get; set; }
    }
}
