/*
 * Plain serializable record classes: JournalBookData with many scalar fields, and four smaller
 * detail classes. None of them has logic or validation; each member is an auto-property that holds
 * its type's default until set. Each detail class repeats SeqJour, the only member name it shares
 * with JournalBookData, and that value is the only link between them; nothing here checks that a
 * matching record exists.
 */
using System;
using System.Collections.Generic;

namespace SELROTEC.ACSystem.Fxn.Util
{
    /// <summary>
    /// [Serializable] makes the runtime serializers write the compiler-generated backing fields of
    /// these auto-properties, so renaming a property changes what is stored and can stop earlier
    /// serialized data from loading.
    /// </summary>
    [Serializable]
    public class JournalBookData
    {
        public int SeqJour { get; set; }
        public int SeqCPJour { get; set; }
        public int IsDeleted { get; set; }
        public int IsCPJour { get; set; }
        public int YmdTR { get; set; }
        public int IsActive { get; set; }
        public int IsClosed { get; set; }
        public int IsTCladj { get; set; }
        public int IsAddLastMonth { get; set; }
        public int IsPreUseSystem { get; set; }
        public int SeqJourDispStyle { get; set; }
        public int SeqJourInpStyle { get; set; }
        public int NoInp { get; set; }
        public int JourNo { get; set; }
        public string AuxJourNo { get; set; }
        public int PageNo { get; set; }
        public string InitWDCoopsys { get; set; }
        public int JourNoRead { get; set; }
        public string VouNo { get; set; }
        public int YmdInpDisp { get; set; }
        public string NMInpUser { get; set; }
        public string TPtn { get; set; }
        public string TBPtn { get; set; }
        public string CDDepDC { get; set; }
        public string NMDepDC { get; set; }
        public string CDAcctDC { get; set; }
        public string NMAcctDC { get; set; }
        public string CDAuxAcctDC { get; set; }
        public string NMAuxAcctDC { get; set; }
        public int CntJourDepBddc { get; set; }
        public string CDDepCC { get; set; }
        public string NMDepCC { get; set; }
        public string CDAcctCC { get; set; }
        public string NMAcctCC { get; set; }
        public string CDAuxAcctCC { get; set; }
        public string NMAuxAcctCC { get; set; }
        public int CntJourDepBdcc { get; set; }
        public string CDCstm { get; set; }
        public string NMCstm { get; set; }
        /// <summary>
        /// CmtxRate is int here but decimal in JournalBookSingleDataComposit and
        /// JournalBookDataCompositSearchPair, so copying between those classes needs a conversion.
        /// </summary>
        public int CmtxRate { get; set; }
        public int IsReduceCmtxRate { get; set; }
        public string CHNo { get; set; }
        public int CatPurday { get; set; }
        public int YmdPurday1 { get; set; }
        public int YmdPurday2 { get; set; }
        public int YmdPurday4Sort { get; set; }
        public string RmkJour { get; set; }
        public string Fund { get; set; }
        public string FundBD { get; set; }
        /// <summary>
        /// The amounts are decimal, so they keep exact decimal fractions rather than binary
        /// floating-point values.
        /// </summary>
        public decimal AmntTR { get; set; }
        public decimal AmntCmtx { get; set; }
        public int IsAutoCalcCmtx { get; set; }
        public int IsOcrCmtxJour { get; set; }
        public int IsOcrDCCmtxJour { get; set; }
        public string CDCmtxAcct { get; set; }
        public string NMCmtxAcct { get; set; }
        public string CDCmtxAuxAcct { get; set; }
        public string NMCmtxAuxAcct { get; set; }
        public decimal YmdHmsDel { get; set; }
        public int InpDispOrd { get; set; }
        public int IsDispPageNo { get; set; }
        public int JourInpStyleOrder { get; set; }
        /// <summary>
        /// GuidDoc starts as null, not an empty list, so it must be checked before it is
        /// enumerated.
        /// </summary>
        public List<string> GuidDoc { get; set; }
        public int IsVoucherGuid { get; set; }
    }

    /// <summary>
    /// The detail classes are also [Serializable] and live independently of JournalBookData, so
    /// each is stored and loaded as its own object.
    /// </summary>
    [Serializable]
    public class JournalBookDepartmentDetailData
    {
        public int SeqJour { get; set; }
        public string CDDep { get; set; }
        public string NMDep { get; set; }
        public decimal AmntNet { get; set; }
        public int IsInpGross { get; set; }
        public decimal AmntGross { get; set; }
        public int PosDisp { get; set; }
        public int IsNetCmtx { get; set; }
    }

    [Serializable]
    public class JournalBookDraftDetailData
    {
        public int SeqJour { get; set; }
        public int SeqDraft { get; set; }
        public decimal AmntDraft { get; set; }
        public string DraftNo { get; set; }
        public decimal YmdDraft { get; set; }
    }

    [Serializable]
    public class JournalBookDensaiDetailData
    {
        public int SeqJour { get; set; }
        public int SeqDensai { get; set; }
        public decimal AmntDensai { get; set; }
        public string DensaiNo { get; set; }
        public decimal YmdDensai { get; set; }
    }

    [Serializable]
    public class JournalBookPlanDetailData
    {
        public int SeqJour { get; set; }
        public decimal DuePayDate { get; set; }
        public decimal PaymentAmnt { get; set; }
    }
}
