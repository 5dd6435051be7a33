/*
 * Declares the enumerations this namespace shares: authentication modes for a registration menu,
 * operation kinds, account-selection tab and tree-view kinds, caller menu categories, sub-ledger
 * output kinds, purchase-date input forms, read targets and read statuses for journal and register
 * entries, and register control-item kinds. Members carry explicit numbers, except in
 * PaymentSourceForReferenceCategory, where ReceiveFixedPeriod is 1 and the next three members take
 * 2, 3 and 4 in declaration order. OperationType and PaymentSourceForReferenceCategory have no
 * member at 0, so an unassigned field of either type holds 0, which matches no named member. The
 * System import supplies the Serializable attribute used on several of these enums.
 */
using System;

namespace SELROTEC.ACSystem.Fxn.Util
{
    /// <summary>理事長登録メニューの認証タイプを表す列挙体</summary>
    public enum PresidentMenuAuthenticationMode
    {
        /// <summary>ASPによる認証モード</summary>
        PresidentASP = 0,

        /// <summary>OMSによる認証モード</summary>
        PresidentOMS = 1,

        /// <summary>イントラの認証モード</summary>
        PresidentIntrafrim = 2
    }

    /// <summary>
    /// 操作種別を表す列挙体
    /// </summary>
    public enum OperationType
    {
        /// <summary>ログイン</summary>
        Login = 1,

        /// <summary>ログイン失敗</summary>
        LoginFail = 2,

        /// <summary>ログアウト</summary>
        Logout = 3,

        /// <summary>ロックアウト</summary>
        LockOut = 4,

        /// <summary>パスワード変更</summary>
        ChangePassword = 5,

        /// <summary>メニュー選択</summary>
        SelectMenu = 6,

        /// <summary>伝票登録</summary>
        RegistSlip = 7,

        /// <summary>月報更新</summary>
        MonthryUpdate = 8,

        /// <summary>決算処理</summary>
        CreateFinancialSettlement = 9,

        /// <summary>登録更新</summary>
        RegistUpdate = 10,

        /// <summary>電子帳簿作成</summary>
        CreateElectricBook = 11,

        /// <summary>組合別データ作成</summary>
        CreateCooperativeData = 12,

        /// <summary>印刷</summary>
        Print = 13,

        /// <summary>プレビュー</summary>
        Preview = 14,

        /// <summary>ファイル出力</summary>
        OutPutFile = 15,

        /// <summary>レポート生成／印刷</summary>
        PrintReport = 16,
    }

    /// <summary>科目選択画面で表示するタブの種類</summary>
    public enum SelectAccountDisplayTabType
    {
        /// <summary>固定値Type(全科目の表示)</summary>
        StandardDispAllAccount = 0,

        /// <summary>固定値Type(為替科目の有効時の表示)</summary>
        StandardDispOrHideFCTab = 1,

        /// <summary>損益Type</summary>
        Profit = 2,

        /// <summary>補助科目管理台帳</summary>
        CustomerControl = 3,
    }

    /// <summary>TreeView登録メニューで表示するTreeを表示する</summary>
    public enum TreeViewType
    {
        /// <summary>部門別集計表用</summary>
        Department = 0,

        /// <summary>元帳用</summary>
        GeneralLedger = 1,

        /// <summary>補助別集計表用</summary>
        MonthlyCheckSundry = 2,
    }

    /// <summary>補助科目登録メニューから個人登録を呼び出す呼び出し元メニュー列挙型</summary>
    public enum RegistHuriganaFormCalledMenuCategory
    {
        /// <summary>科目</summary>
        Account = 1,

        /// <summary>科目区分</summary>
        Auxiliary = 2,

        /// <summary>補助科目</summary>
        Customer = 3,

        /// <summary>部門</summary>
        Department = 4,

        /// <summary>資金運用管理情報</summary>
        FullMenu = 5,

        /// <summary>未選択</summary>
        None = 0
    }

    /// <summary>CSV作成ユーティリティ内部で、補助簿出力種別</summary>
    public enum PaymentSourceForReferenceCategory
    {
        /// <summary>「定期預る」</summary>
        ReceiveFixedPeriod = 1,

        /// <summary>「定期預ける」</summary>
        PayFixedPeriod,

        /// <summary>「借入」</summary>
        Loan,

        /// <summary>「積金」</summary>
        AccumulatedFund
    }

    /// <summary>購入日の入力形態についての定数（ゼロモード、自動生成、従来の３つの整理し定数化する）</summary>
    public enum PuchaseDayInputCategory
    {
        /// <summary>未選択</summary>	
        None = 0,

        /// <summary>年月日</summary>
        YearMonthDay = 1,

        /// <summary>期年月日</summary>
        TermYearMonthDay = 2,

        /// <summary>年月</summary>
        YearMonth = 3,

        /// <summary>期年月</summary>
        TermYearMonth = 4,

        /// <summary>省略（DB側で自動挿入か、履歴データの場合）</summary>
        Omit = 9
    }

    /// <summary>仕訳の読取対象、対象外判別</summary>
    [Serializable]
    public enum TDSJudgeReadCategory
    {
        /// <summary>読取対象（入力中）</summary>
        Read = 0,

        /// <summary>読取対象外（登録済）</summary>
        UNRead = 1
    }

    /// <summary>仕訳読取ステータス</summary>
    [Serializable]
    public enum TDSReadStatusCategory
    {
        /// <summary>
        /// Zero makes None the value that a field or array element of this type holds before
        /// anything is assigned, so an unset status reads as None.
        /// </summary>
        None = 0,　//未設定  

        /// <summary>
        /// The values 1 to 3 are written out explicitly, so adding or reordering members does not
        /// change the number behind any existing status.
        /// </summary>
        ConrirmEnd = 1,　//確定OK

        NeedModify = 2,　//要修正 

        /// <summary>
        /// ReadEnd is the highest defined value; casting an int outside 0 to 3 to this type still
        /// succeeds but gives a value matching no named member.
        /// </summary>
        ReadEnd = 3　//読取済み

    }

    /// <summary>レジ仕訳の読取対象、対象外判別</summary>
    [Serializable]
    public enum RegiJudgeReadCategory
    {
        /// <summary>読取対象（入力中）</summary>
        Read = 0,

        /// <summary>読取対象外（登録済）</summary>
        UNRead = 1
    }

    /// <summary>レジ仕訳読取ステータス</summary>
    [Serializable]
    public enum RegiReadStatusCategory
    {
        /// <summary>
        /// These are the same names and numbers as TDSReadStatusCategory, but this is a separate
        /// type; converting between the two needs an explicit cast, which keeps the number, so
        /// NeedModify (2) becomes NeedModify (2).
        /// </summary>
        None = 0,　//未設定  

        ConrirmEnd = 1,　//確定OK

        NeedModify = 2,　//要修正 

        ReadEnd = 3　//読取済み

    }

    /// <summary>レジ仕訳 管理項目区分</summary>
    [Serializable]
    public enum RegiControlItemCategory
    {
        /// <summary>未設定</summary>
        None = 0,

        /// <summary>店コード</summary>
        Store = 1,

        /// <summary>商品コード</summary>
        Product = 2,

        /// <summary>カードNO</summary>
        Card = 3,

        /// <summary>レジ端末番号</summary>
        RegiTerminal = 4
    }
}
