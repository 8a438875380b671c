// Stand-in for the CDS client library's fax server settings: the settings by name, kept in the
// stand-in's store under "FaxServerConfig"; a setting never written is null.
using System.Collections.Generic;
using ConfigDataService.StandIn;

namespace SWConfigDataClientLib.Proxies.FaxServerConfig
{
    public enum EFaxServerConfigConfirmationMode
    {
        EFaxSCCFirstPageLow,
    }

    public enum EFaxServerConfigConfirmationToEmailAttachmentFormat
    {
        EFaxSCCTEAFPDF,
    }

    public enum EActivityLogType
    {
        EActLogTypeNone,
    }

    public class FaxServerConfigEntry : ValueEntry
    {
        private const string StoreKey = "FaxServerConfig";

        public string H323Alias { get => this.Get<string>(); set => this.Set(value); }

        public int QueueScanInterval { get => this.Get<int>(); set => this.Set(value); }

        public bool IsQueueScanIntervalNull => this.IsNull(nameof(QueueScanInterval));

        public int Bps { get => this.Get<int>(); set => this.Set(value); }

        public bool IsBpsNull => this.IsNull(nameof(Bps));

        public string FaxHeader { get => this.Get<string>(); set => this.Set(value); }

        public bool IsFaxHeaderNull => this.IsNull(nameof(FaxHeader));

        public int DBLevel { get => this.Get<int>(); set => this.Set(value); }

        public bool IsDBLevelNull => this.IsNull(nameof(DBLevel));

        public bool TxConfAllowAttachEntireFax { get => this.Get<bool>(); set => this.Set(value); }

        public bool IsTxConfAllowAttachEntireFaxNull => this.IsNull(nameof(TxConfAllowAttachEntireFax));

        public bool TxConfAllowKeepInErrorFaxesFolder { get => this.Get<bool>(); set => this.Set(value); }

        public bool IsTxConfAllowKeepInErrorFaxesFolderNull => this.IsNull(nameof(TxConfAllowKeepInErrorFaxesFolder));

        public bool TxConfAllowKeepInSentFaxesFolder { get => this.Get<bool>(); set => this.Set(value); }

        public bool IsTxConfAllowKeepInSentFaxesFolderNull => this.IsNull(nameof(TxConfAllowKeepInSentFaxesFolder));

        public bool TxConfAllToEmailEnabled { get => this.Get<bool>(); set => this.Set(value); }

        public bool IsTxConfAllToEmailEnabledNull => this.IsNull(nameof(TxConfAllToEmailEnabled));

        public EFaxServerConfigConfirmationMode TxConfAllToEmailMode { get => this.Get<EFaxServerConfigConfirmationMode>(); set => this.Set(value); }

        public bool IsTxConfAllToEmailModeNull => this.IsNull(nameof(TxConfAllToEmailMode));

        public string TxConfAllToEmailAddress { get => this.Get<string>(); set => this.Set(value); }

        public bool IsTxConfAllToEmailAddressNull => this.IsNull(nameof(TxConfAllToEmailAddress));

        public EFaxServerConfigConfirmationToEmailAttachmentFormat TxConfAllToEmailAttachmentFormat { get => this.Get<EFaxServerConfigConfirmationToEmailAttachmentFormat>(); set => this.Set(value); }

        public bool IsTxConfAllToEmailAttachmentFormatNull => this.IsNull(nameof(TxConfAllToEmailAttachmentFormat));

        public bool TxConfAllToPrinterEnabled { get => this.Get<bool>(); set => this.Set(value); }

        public bool IsTxConfAllToPrinterEnabledNull => this.IsNull(nameof(TxConfAllToPrinterEnabled));

        public EFaxServerConfigConfirmationMode TxConfAllToPrinterMode { get => this.Get<EFaxServerConfigConfirmationMode>(); set => this.Set(value); }

        public bool IsTxConfAllToPrinterModeNull => this.IsNull(nameof(TxConfAllToPrinterMode));

        public string TxConfAllToPrinterName { get => this.Get<string>(); set => this.Set(value); }

        public bool IsTxConfAllToPrinterNameNull => this.IsNull(nameof(TxConfAllToPrinterName));

        public string TxConfAllToPrinterGateway { get => this.Get<string>(); set => this.Set(value); }

        public bool IsTxConfAllToPrinterGatewayNull => this.IsNull(nameof(TxConfAllToPrinterGateway));

        public bool JournalIncomingEnabled { get => this.Get<bool>(); set => this.Set(value); }

        public bool IsJournalIncomingEnabledNull => this.IsNull(nameof(JournalIncomingEnabled));

        public bool JournalOutgoingEnabled { get => this.Get<bool>(); set => this.Set(value); }

        public bool IsJournalOutgoingEnabledNull => this.IsNull(nameof(JournalOutgoingEnabled));

        public int JournalScheduleType { get => this.Get<int>(); set => this.Set(value); }

        public bool IsJournalScheduleTypeNull => this.IsNull(nameof(JournalScheduleType));

        public string JournalScheduleData { get => this.Get<string>(); set => this.Set(value); }

        public bool IsJournalScheduleDataNull => this.IsNull(nameof(JournalScheduleData));

        public string JournalPrinterName { get => this.Get<string>(); set => this.Set(value); }

        public bool IsJournalPrinterNameNull => this.IsNull(nameof(JournalPrinterName));

        public string JournalPrinterGateway { get => this.Get<string>(); set => this.Set(value); }

        public bool IsJournalPrinterGatewayNull => this.IsNull(nameof(JournalPrinterGateway));

        public string CoverFontFace { get => this.Get<string>(); set => this.Set(value); }

        public bool IsCoverFontFaceNull => this.IsNull(nameof(CoverFontFace));

        public int CoverFontSize { get => this.Get<int>(); set => this.Set(value); }

        public bool IsCoverFontSizeNull => this.IsNull(nameof(CoverFontSize));

        public bool CoverFontItalic { get => this.Get<bool>(); set => this.Set(value); }

        public bool IsCoverFontItalicNull => this.IsNull(nameof(CoverFontItalic));

        public bool CoverFontUnderline { get => this.Get<bool>(); set => this.Set(value); }

        public bool IsCoverFontUnderlineNull => this.IsNull(nameof(CoverFontUnderline));

        public int CoverFontWeight { get => this.Get<int>(); set => this.Set(value); }

        public bool IsCoverFontWeightNull => this.IsNull(nameof(CoverFontWeight));

        public int CoverMarginTop { get => this.Get<int>(); set => this.Set(value); }

        public bool IsCoverMarginTopNull => this.IsNull(nameof(CoverMarginTop));

        public int CoverMarginBottom { get => this.Get<int>(); set => this.Set(value); }

        public bool IsCoverMarginBottomNull => this.IsNull(nameof(CoverMarginBottom));

        public int CoverMarginLeft { get => this.Get<int>(); set => this.Set(value); }

        public bool IsCoverMarginLeftNull => this.IsNull(nameof(CoverMarginLeft));

        public int CoverMarginRight { get => this.Get<int>(); set => this.Set(value); }

        public bool IsCoverMarginRightNull => this.IsNull(nameof(CoverMarginRight));

        public string CoverPageFile { get => this.Get<string>(); set => this.Set(value); }

        public bool IsCoverPageFileNull => this.IsNull(nameof(CoverPageFile));

        public string CoverGraphicHeader { get => this.Get<string>(); set => this.Set(value); }

        public bool IsCoverGraphicHeaderNull => this.IsNull(nameof(CoverGraphicHeader));

        public string CoverGraphicFooter { get => this.Get<string>(); set => this.Set(value); }

        public bool IsCoverGraphicFooterNull => this.IsNull(nameof(CoverGraphicFooter));

        public EActivityLogType ActivityLogType { get => this.Get<EActivityLogType>(); set => this.Set(value); }

        public bool IsActivityLogTypeNull => this.IsNull(nameof(ActivityLogType));

        public string ActivityLogPath { get => this.Get<string>(); set => this.Set(value); }

        public bool IsActivityLogPathNull => this.IsNull(nameof(ActivityLogPath));

        public string ActivityLogFileName { get => this.Get<string>(); set => this.Set(value); }

        public bool IsActivityLogFileNameNull => this.IsNull(nameof(ActivityLogFileName));

        public int ActivityLogSize { get => this.Get<int>(); set => this.Set(value); }

        public bool IsActivityLogSizeNull => this.IsNull(nameof(ActivityLogSize));

        public string ActivityLogDBString { get => this.Get<string>(); set => this.Set(value); }

        public bool IsActivityLogDBStringNull => this.IsNull(nameof(ActivityLogDBString));

        public string DefaultTextFontFace { get => this.Get<string>(); set => this.Set(value); }

        public bool IsDefaultTextFontFaceNull => this.IsNull(nameof(DefaultTextFontFace));

        public int DefaultTextFontSize { get => this.Get<int>(); set => this.Set(value); }

        public bool IsDefaultTextFontSizeNull => this.IsNull(nameof(DefaultTextFontSize));

        public bool DefaultTextFontItalic { get => this.Get<bool>(); set => this.Set(value); }

        public bool IsDefaultTextFontItalicNull => this.IsNull(nameof(DefaultTextFontItalic));

        public bool DefaultTextFontUnderline { get => this.Get<bool>(); set => this.Set(value); }

        public bool IsDefaultTextFontUnderlineNull => this.IsNull(nameof(DefaultTextFontUnderline));

        public int DefaultTextFontWeight { get => this.Get<int>(); set => this.Set(value); }

        public bool IsDefaultTextFontWeightNull => this.IsNull(nameof(DefaultTextFontWeight));

        public int DefaultTextMarginTop { get => this.Get<int>(); set => this.Set(value); }

        public bool IsDefaultTextMarginTopNull => this.IsNull(nameof(DefaultTextMarginTop));

        public int DefaultTextMarginBottom { get => this.Get<int>(); set => this.Set(value); }

        public bool IsDefaultTextMarginBottomNull => this.IsNull(nameof(DefaultTextMarginBottom));

        public int DefaultTextMarginLeft { get => this.Get<int>(); set => this.Set(value); }

        public bool IsDefaultTextMarginLeftNull => this.IsNull(nameof(DefaultTextMarginLeft));

        public int DefaultTextMarginRight { get => this.Get<int>(); set => this.Set(value); }

        public bool IsDefaultTextMarginRightNull => this.IsNull(nameof(DefaultTextMarginRight));

        /// <summary>
        /// The stored settings, null when the store holds none.
        /// </summary>
        internal static FaxServerConfigEntry Read()
        {
            var values = Store.Read<Dictionary<string, object>>(StoreKey);
            return values == null ? null : new FaxServerConfigEntry { Values = values };
        }

        internal void Write()
        {
            Store.Write(StoreKey, this.Values);
        }
    }
}
