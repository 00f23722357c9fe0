/*
 * Holds plain settable flags, plus two read-only ones derived by negation. Because of those two, a
 * new instance already reads as 'first mail from this sender' and 'has links or attachments' until
 * the stored flags are set.
 */
namespace OutlookAddIn_VSTO.Models
{
    /// <summary>
    /// The verdict flags of one mail: the analyzer pane sets them, the summary pane reads them.
    /// </summary>
    public class SummaryProperties
    {
        /// <summary>
        /// Stored on its own, not computed from the two category flags below, so whoever sets those
        /// must keep this one in step; AreMismatchTagsExist works the same way.
        /// </summary>
        public bool IsAnyDomainInHarmfulOrNotificationCategory { get; set; }
        public bool IsAnyDomainInHarmfulCategory { get; set; }
        public bool IsAnyDomainInNotificationCategory { get; set; }
        public bool IsSenderInExceptionList { get; set; }
        public bool IsSPFFail { get; set; }
        public bool AreAttachmentAndLinkNotExist { get; set; }
        /// <summary>
        /// Read-only and true while AreAttachmentAndLinkNotExist is still false, which is its
        /// default.
        /// </summary>
        public bool IsAnyLinkOrAttachmentExisted => !AreAttachmentAndLinkNotExist;
        public bool IsThereAnyLink { get; set; }
        public bool IsAnyLinksNameAndHrefDifferent { get; set; }
        public bool IsAnyPictureWithLinkExist { get; set; }
        public bool IsAnyEmailReceivedFromThisSenderBefore { get; set; }
        /// <summary>
        /// Read-only and true until IsAnyEmailReceivedFromThisSenderBefore is set.
        /// </summary>
        public bool IsThisFirstEmailReceivedFromThisSender => !IsAnyEmailReceivedFromThisSenderBefore;
        public bool IsSenderInfoMismatchTagExist { get; set; }
        public bool IsLinkSenderDomainMismatchTagExist { get; set; }
        public bool AreMismatchTagsExist { get; set; }
        public bool IsSuspiciousWordExist { get; set; }
        public bool AreToAndFromSame { get; set; }
        public bool IsFromReplyToMismatchTagExist { get; set; }
        public bool AreToAndCcEmpty { get; set; }
        public bool IsSuspiciousCharacterInDomainExist { get; set; }
        public bool IsSuspiciousCharacterInFromOrToFieldsExist { get; set; }
        public bool IsMailForAwareness { get; set; }
        public bool IsSuspiciousAttachmentExisted { get; set; }
        public bool IsAnyAttachmentContainsMacro { get; set; }
        public bool IsThereAnyErrorOnAttachmentAnalysis { get; set; }
        public bool IsThereAnyFormOrShortenerURLInFirstEmail { get; set; }
        public bool IsThereAnyFormOrShortenerURL { get; set; }
    }

    /// <summary>
    /// Pairs an attachment's position with a count; nothing in this file fills it.
    /// </summary>
    public class LinkNumberInAttachmentType
    {
        public int attachment_index { get; set; }
        public int count { get; set; }
    }
}
