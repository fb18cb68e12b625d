/*
 * Converts paper sizes between the System.Drawing.Printing PaperKind enum and the System.Printing
 * PageMediaSizeName enum through two extension methods. The static constructor fills a
 * hand-written forward table and then builds the reverse table by inverting it, so that one table
 * drives both directions. The mapping is not one-to-one: several paper kinds share one media name
 * and many map to Unknown, so converting a PaperKind there and back can return a different kind.
 * Values absent from a table fall back to Unknown or Custom instead of throwing.
 */
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Printing;

namespace Jalmetor.NovaScope.View.Print
{
    /// <summary>
    /// Static so that its methods work as extensions on either enum, as in
    /// PaperKind.A4.ToPageMediaSizeName(); its only state is the two tables below, which are
    /// written only in the static constructor.
    /// </summary>
    public static class PageNameConverter
    {
        /// <summary>
        /// Forward table and the single source for both directions: a pairing added or changed here
        /// also reaches the reverse table through the inversion. Kinds it does not list convert to
        /// Unknown.
        /// </summary>
        private static readonly Dictionary<PaperKind, PageMediaSizeName> PaperKind2PageMediaSizeName;
        /// <summary>
        /// Reverse table, created empty and filled only by the static constructor from the forward
        /// table; each media name ends up with exactly one PaperKind.
        /// </summary>
        private static readonly Dictionary<PageMediaSizeName, PaperKind> PageMediaSizeName2PaperKind =
            new Dictionary<PageMediaSizeName, PaperKind>();

        /// <summary>
        /// Runs once before either method is first used; the forward table must be complete before
        /// the loop inverts it, so these two steps cannot swap places.
        /// </summary>
        static PageNameConverter()
        {
            // Media names shared by several kinds include NorthAmericaTabloid (Tabloid, Ledger,
            // Standard11x17), ISOB4 (B4, IsoB4), ISOB5Extra (B5, B5Extra) and
            // JapanHagakiPostcardRotated (both rotated Japanese postcards); many other kinds, such
            // as Custom, LetterSmall, A4Small and the transverse sizes, are given Unknown.
            PaperKind2PageMediaSizeName = new Dictionary<PaperKind, PageMediaSizeName>
                                          {
                {PaperKind.Custom, PageMediaSizeName.Unknown},
                {PaperKind.Letter, PageMediaSizeName.NorthAmericaLetter},
                {PaperKind.LetterSmall, PageMediaSizeName.Unknown},
                {PaperKind.Tabloid, PageMediaSizeName.NorthAmericaTabloid},
                {PaperKind.Ledger, PageMediaSizeName.NorthAmericaTabloid},
                {PaperKind.Legal, PageMediaSizeName.NorthAmericaLegal},
                {PaperKind.Statement, PageMediaSizeName.NorthAmericaStatement},
                {PaperKind.Executive, PageMediaSizeName.NorthAmericaExecutive},
                {PaperKind.A3, PageMediaSizeName.ISOA3},
                {PaperKind.A4, PageMediaSizeName.ISOA4},
                {PaperKind.A4Small, PageMediaSizeName.Unknown},
                {PaperKind.A5, PageMediaSizeName.ISOA5},
                {PaperKind.B4, PageMediaSizeName.ISOB4},
                {PaperKind.B5, PageMediaSizeName.ISOB5Extra},
                {PaperKind.Folio, PageMediaSizeName.OtherMetricFolio},
                {PaperKind.Quarto, PageMediaSizeName.NorthAmericaQuarto},
                {PaperKind.Standard10x14, PageMediaSizeName.NorthAmerica10x14},
                {PaperKind.Standard11x17, PageMediaSizeName.NorthAmericaTabloid},
                {PaperKind.Note, PageMediaSizeName.NorthAmericaNote},
                {PaperKind.Number9Envelope, PageMediaSizeName.NorthAmericaNumber9Envelope},
                {PaperKind.Number10Envelope, PageMediaSizeName.NorthAmericaNumber10Envelope},
                {PaperKind.Number11Envelope, PageMediaSizeName.NorthAmericaNumber11Envelope},
                {PaperKind.Number12Envelope, PageMediaSizeName.NorthAmericaNumber12Envelope},
                {PaperKind.Number14Envelope, PageMediaSizeName.NorthAmericaNumber14Envelope},
                {PaperKind.CSheet, PageMediaSizeName.NorthAmericaCSheet},
                {PaperKind.DSheet, PageMediaSizeName.NorthAmericaDSheet},
                {PaperKind.ESheet, PageMediaSizeName.NorthAmericaESheet},
                {PaperKind.DLEnvelope, PageMediaSizeName.ISODLEnvelope},
                {PaperKind.C5Envelope, PageMediaSizeName.ISOC5Envelope},
                {PaperKind.C3Envelope, PageMediaSizeName.ISOC3Envelope},
                {PaperKind.C4Envelope, PageMediaSizeName.ISOC4Envelope},
                {PaperKind.C6Envelope, PageMediaSizeName.ISOC6Envelope},
                {PaperKind.C65Envelope, PageMediaSizeName.ISOC6C5Envelope},
                {PaperKind.B4Envelope, PageMediaSizeName.ISOB4Envelope},
                {PaperKind.B5Envelope, PageMediaSizeName.ISOB5Envelope},
                {PaperKind.B6Envelope, PageMediaSizeName.Unknown},
                {PaperKind.ItalyEnvelope, PageMediaSizeName.OtherMetricItalianEnvelope},
                {PaperKind.MonarchEnvelope, PageMediaSizeName.NorthAmericaMonarchEnvelope},
                {PaperKind.PersonalEnvelope, PageMediaSizeName.NorthAmericaPersonalEnvelope},
                {PaperKind.USStandardFanfold, PageMediaSizeName.Unknown},
                {PaperKind.GermanStandardFanfold, PageMediaSizeName.NorthAmericaGermanStandardFanfold},
                {PaperKind.GermanLegalFanfold, PageMediaSizeName.NorthAmericaGermanLegalFanfold},
                {PaperKind.IsoB4, PageMediaSizeName.ISOB4},
                {PaperKind.JapanesePostcard, PageMediaSizeName.JapanHagakiPostcard},
                {PaperKind.Standard9x11, PageMediaSizeName.Unknown},
                {PaperKind.Standard10x11, PageMediaSizeName.Unknown},
                {PaperKind.Standard15x11, PageMediaSizeName.Unknown},
                {PaperKind.InviteEnvelope, PageMediaSizeName.OtherMetricInviteEnvelope},
                {PaperKind.LetterExtra, PageMediaSizeName.NorthAmericaLetterExtra},
                {PaperKind.LegalExtra, PageMediaSizeName.NorthAmericaLegalExtra},
                {PaperKind.TabloidExtra, PageMediaSizeName.NorthAmericaTabloidExtra},
                {PaperKind.A4Extra, PageMediaSizeName.ISOA4Extra},
                {PaperKind.LetterTransverse, PageMediaSizeName.Unknown},
                {PaperKind.A4Transverse, PageMediaSizeName.Unknown},
                {PaperKind.LetterExtraTransverse, PageMediaSizeName.Unknown},
                {PaperKind.APlus, PageMediaSizeName.Unknown},
                {PaperKind.BPlus, PageMediaSizeName.Unknown},
                {PaperKind.LetterPlus, PageMediaSizeName.NorthAmericaLetterPlus},
                {PaperKind.A4Plus, PageMediaSizeName.OtherMetricA4Plus},
                {PaperKind.A5Transverse, PageMediaSizeName.Unknown},
                {PaperKind.B5Transverse, PageMediaSizeName.Unknown},
                {PaperKind.A3Extra, PageMediaSizeName.ISOA3Extra},
                {PaperKind.A5Extra, PageMediaSizeName.ISOA5Extra},
                {PaperKind.B5Extra, PageMediaSizeName.ISOB5Extra},
                {PaperKind.A2, PageMediaSizeName.ISOA2},
                {PaperKind.A3Transverse, PageMediaSizeName.Unknown},
                {PaperKind.A3ExtraTransverse, PageMediaSizeName.Unknown},
                {PaperKind.JapaneseDoublePostcard, PageMediaSizeName.JapanDoubleHagakiPostcard},
                {PaperKind.A6, PageMediaSizeName.ISOA6},
                {PaperKind.JapaneseEnvelopeKakuNumber2, PageMediaSizeName.JapanKaku2Envelope},
                {PaperKind.JapaneseEnvelopeKakuNumber3, PageMediaSizeName.JapanKaku3Envelope},
                {PaperKind.JapaneseEnvelopeChouNumber3, PageMediaSizeName.JapanChou3Envelope},
                {PaperKind.JapaneseEnvelopeChouNumber4, PageMediaSizeName.JapanChou4Envelope},
                {PaperKind.LetterRotated, PageMediaSizeName.NorthAmericaLetterRotated},
                {PaperKind.A3Rotated, PageMediaSizeName.ISOA3Rotated},
                {PaperKind.A4Rotated, PageMediaSizeName.ISOA4Rotated},
                {PaperKind.A5Rotated, PageMediaSizeName.ISOA5Rotated},
                {PaperKind.B4JisRotated, PageMediaSizeName.JISB4Rotated},
                {PaperKind.B5JisRotated, PageMediaSizeName.JISB5Rotated},
                {PaperKind.JapanesePostcardRotated, PageMediaSizeName.JapanHagakiPostcardRotated},
                {PaperKind.JapaneseDoublePostcardRotated, PageMediaSizeName.JapanHagakiPostcardRotated},
                {PaperKind.A6Rotated, PageMediaSizeName.ISOA6Rotated},
                {PaperKind.JapaneseEnvelopeKakuNumber2Rotated, PageMediaSizeName.JapanKaku2EnvelopeRotated},
                {PaperKind.JapaneseEnvelopeKakuNumber3Rotated, PageMediaSizeName.JapanKaku3EnvelopeRotated},
                {PaperKind.JapaneseEnvelopeChouNumber3Rotated, PageMediaSizeName.JapanChou3EnvelopeRotated},
                {PaperKind.JapaneseEnvelopeChouNumber4Rotated, PageMediaSizeName.JapanChou4EnvelopeRotated},
                {PaperKind.B6Jis, PageMediaSizeName.JISB6},
                {PaperKind.B6JisRotated, PageMediaSizeName.JISB6Rotated},
                {PaperKind.Standard12x11, PageMediaSizeName.Unknown},
                {PaperKind.JapaneseEnvelopeYouNumber4, PageMediaSizeName.JapanYou4Envelope},
                {PaperKind.JapaneseEnvelopeYouNumber4Rotated, PageMediaSizeName.JapanYou4EnvelopeRotated},
                {PaperKind.Prc16K, PageMediaSizeName.PRC16K},
                {PaperKind.Prc32K, PageMediaSizeName.PRC32K},
                {PaperKind.Prc32KBig, PageMediaSizeName.PRC32KBig},
                {PaperKind.PrcEnvelopeNumber1, PageMediaSizeName.PRC1Envelope},
                {PaperKind.PrcEnvelopeNumber2, PageMediaSizeName.PRC2Envelope},
                {PaperKind.PrcEnvelopeNumber3, PageMediaSizeName.PRC3Envelope},
                {PaperKind.PrcEnvelopeNumber4, PageMediaSizeName.PRC4Envelope},
                {PaperKind.PrcEnvelopeNumber5, PageMediaSizeName.PRC5Envelope},
                {PaperKind.PrcEnvelopeNumber6, PageMediaSizeName.PRC6Envelope},
                {PaperKind.PrcEnvelopeNumber7, PageMediaSizeName.PRC7Envelope},
                {PaperKind.PrcEnvelopeNumber8, PageMediaSizeName.PRC8Envelope},
                {PaperKind.PrcEnvelopeNumber9, PageMediaSizeName.PRC9Envelope},
                {PaperKind.PrcEnvelopeNumber10, PageMediaSizeName.PRC10Envelope},
                {PaperKind.Prc16KRotated, PageMediaSizeName.PRC16KRotated},
                {PaperKind.Prc32KRotated, PageMediaSizeName.PRC32KRotated},
                {PaperKind.Prc32KBigRotated, PageMediaSizeName.Unknown},
                {PaperKind.PrcEnvelopeNumber1Rotated, PageMediaSizeName.PRC1EnvelopeRotated},
                {PaperKind.PrcEnvelopeNumber2Rotated, PageMediaSizeName.PRC2EnvelopeRotated},
                {PaperKind.PrcEnvelopeNumber3Rotated, PageMediaSizeName.PRC3EnvelopeRotated},
                {PaperKind.PrcEnvelopeNumber4Rotated, PageMediaSizeName.PRC4EnvelopeRotated},
                {PaperKind.PrcEnvelopeNumber5Rotated, PageMediaSizeName.PRC5EnvelopeRotated},
                {PaperKind.PrcEnvelopeNumber6Rotated, PageMediaSizeName.PRC6EnvelopeRotated},
                {PaperKind.PrcEnvelopeNumber7Rotated, PageMediaSizeName.PRC7EnvelopeRotated},
                {PaperKind.PrcEnvelopeNumber8Rotated, PageMediaSizeName.PRC8EnvelopeRotated},
                {PaperKind.PrcEnvelopeNumber9Rotated, PageMediaSizeName.PRC9EnvelopeRotated},
                {PaperKind.PrcEnvelopeNumber10Rotated, PageMediaSizeName.PRC10EnvelopeRotated}
                                          };

            // Inverts the forward table; for a media name shared by several kinds, the kind
            // enumerated last overwrites the earlier ones, so ISOB4 keeps either B4 or IsoB4 but
            // not both.
            foreach (KeyValuePair<PaperKind, PageMediaSizeName> kvp in PaperKind2PageMediaSizeName)
            {
                // The indexer is used instead of Add because Add would throw as soon as a second
                // kind maps to a media name already present.
                PageMediaSizeName2PaperKind[kvp.Value] = kvp.Key; // guarantee one Paperkind per PageMediaSizeName
            }
            // Unknown is the target of many kinds, so after the loop it would hold whichever of
            // them was enumerated last; this line pins it to Custom, matching ToPaperKind's own
            // fallback, so Unknown and unlisted names convert the same way.
            PageMediaSizeName2PaperKind[PageMediaSizeName.Unknown] = PaperKind.Custom;
        }

        /// <summary>
        /// Returns the table's media name, for example A4 to ISOA4 and Ledger to
        /// NorthAmericaTabloid; an unlisted kind returns Unknown, the same result as a kind mapped
        /// to Unknown explicitly, so a caller cannot tell the two apart.
        /// </summary>
        public static PageMediaSizeName ToPageMediaSizeName(this PaperKind paperKind)
        {
            // The ContainsKey check keeps an unlisted kind away from the indexer, which would
            // throw KeyNotFoundException.
            if (!PaperKind2PageMediaSizeName.ContainsKey(paperKind))
            {
                return PageMediaSizeName.Unknown;
            }

            return PaperKind2PageMediaSizeName[paperKind];
        }

        /// <summary>
        /// Returns the one kind kept for the name: ISOA4 gives A4, while NorthAmericaTabloid gives
        /// whichever of Tabloid, Ledger and Standard11x17 was written last during inversion, so
        /// converting Ledger there and back need not return Ledger. Unknown gives Custom.
        /// </summary>
        public static PaperKind ToPaperKind(this PageMediaSizeName pageMediaSizeName)
        {
            // Media names that never appear as a forward value are absent from the reverse table
            // and end in Custom.
            if (!PageMediaSizeName2PaperKind.ContainsKey(pageMediaSizeName))
            {
                return PaperKind.Custom;
            }

            return PageMediaSizeName2PaperKind[pageMediaSizeName];
        }
    }
}
