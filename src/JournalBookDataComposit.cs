/*
 * Serializable composite record shapes. JournalBookDataComposit carries shared header fields and
 * holds two JournalBookSingleDataComposit objects plus one JournalBookDataCompositSearchPair. The
 * nested objects are serialized with the parent as one object graph, so each nested class must
 * stay [Serializable] for the parent to serialize.
 */
using System;
using System.Collections.Generic;

namespace SELROTEC.ACSystem.Fxn.Util
{
    [Serializable]
    public class JournalBookDataComposit
    {
        public int YmdTR { get; set; }
        public int JourNo { get; set; }
        public string VouNo { get; set; }
        public string CHNo { get; set; }
        /// <summary>
        /// DebtorSlip, CreditSlip and PairSlip stay null until assigned; nothing in these classes
        /// creates them.
        /// </summary>
        public JournalBookSingleDataComposit DebtorSlip { get; set; }
        public JournalBookSingleDataComposit CreditSlip { get; set; }
        public JournalBookDataCompositSearchPair PairSlip { get; set; }
        public string RmkJour { get; set; }
        public string NMCstm { get; set; }
        public string CDCstm { get; set; }
        public int CatPurday { get; set; }
        public int YmdPurday1 { get; set; }
        public int YmdPurday2 { get; set; }
        public int JourNoReadset { get; set; }
        public int SeqCPJour { get; set; }
        public string Fund { get; set; }
        public string FundBD { get; set; }
        /// <summary>
        /// IsTclAdj differs in case from IsTCladj in JournalBookData, and JourNoReadset differs
        /// from JourNoRead, so name-based mapping between the two classes misses both.
        /// </summary>
        public int IsTclAdj { get; set; }
        public string InitWDCoopsys { get; set; }
        public int PageNo { get; set; }
        public int IsDispPageNo { get; set; }
        public int IsPreUseSystem { get; set; }
        public int IsClosed { get; set; }
        public int IsCPJour { get; set; }
        /// <summary>
        /// GuidDocs starts as null, and its name differs from GuidDoc in JournalBookData, so
        /// name-based copying does not pair them.
        /// </summary>
        public List<string> GuidDocs { get; set; }
        public int IsApproved { get; set; }
        public int IsActive { get; set; }
        public string AuxJourNo { get; set; }
        public string NMInpUser { get; set; }
        public string NMApprovedUser { get; set; }
        /// <summary>
        /// IsYellow is the only bool flag in this class; every other Is member here is an int.
        /// </summary>
        public bool IsYellow { get; set; }
    }

    [Serializable]
    public class JournalBookSingleDataComposit
    {
        public string CDAcct { get; set; }
        public string NMAcct { get; set; }
        public string CDAuxAcct { get; set; }
        public string NMAuxAcct { get; set; }
        public string CDDep { get; set; }
        public string NMDep { get; set; }
        public string TPtn { get; set; }
        public string TBPtn { get; set; }
        public decimal CmtxRate { get; set; }
        public int IsReduceCmtxRate { get; set; }
        public decimal AmntTR { get; set; }
        public decimal AmntCmtx { get; set; }
        public int IsAutoCalcCmtx { get; set; }
        public int IsOcrCmtxJour { get; set; }
        public int PosDispCpjour { get; set; }
        public string SlipDetailDepCode { get; set; }
        public string SlipDetailDepName { get; set; }
        public int SeqJour { get; set; }
        public int NoInp { get; set; }
        public string CDCmtxAcct { get; set; }
        public string CDCmtxAuxAcct { get; set; }
        public string NMCmtxAcct { get; set; }
        public int YmdInpDisp { get; set; }
        public int IsContainDepBd { get; set; }
    }

    /// <summary>
    /// ペアの伝票特有の項目
    /// </summary>
    [Serializable]
    public class JournalBookDataCompositSearchPair
    {
        /// <summary>
        /// Every member of this class also appears with the same name and type in
        /// JournalBookSingleDataComposit, which adds further members such as AmntCmtx and
        /// SlipDetailDepCode.
        /// </summary>
        public int SeqJour { get; set; }
        public string CDAcct { get; set; }
        public string NMAcct { get; set; }
        public string CDAuxAcct { get; set; }
        public string NMAuxAcct { get; set; }
        public string CDDep { get; set; }
        public string NMDep { get; set; }
        public string TPtn { get; set; }
        public string TBPtn { get; set; }
        public decimal CmtxRate { get; set; }
        public int IsReduceCmtxRate { get; set; }
        public decimal AmntTR { get; set; }
        public int YmdInpDisp { get; set; }
        public int IsAutoCalcCmtx { get; set; }
        public int IsOcrCmtxJour { get; set; }
        public int NoInp { get; set; }
        public int IsContainDepBd { get; set; }
    }
}
