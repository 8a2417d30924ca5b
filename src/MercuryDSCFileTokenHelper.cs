/*
 * Supplies the file-name tokens for DSC files: the Mercury token list, with a cell serial number
 * token added for users at or below the HighEnd level.
 */
using System.Collections.Generic;
using CalroVex.CommonComponents.General;
using CalroVex.Mercury.General;
using CalroVex.Utils;
using CalroVex.Utils.MainApp;

namespace CalroVex.InstrumentTriosMercuryDSC
{
    /// <summary>
    /// Represents an extended class derived from <see cref="MercuryFileTokenHelper"/>
    /// consist of list of Mercury based file format tokens.
    /// </summary>
    public class MercuryDSCFileTokenHelper : MercuryFileTokenHelper
    {
        /// <summary>
        /// Static, so this one field is shared by every instance of the helper; its display text
        /// comes from the resource strings.
        /// </summary>
        protected static FileNameToken CellSerialNumberToken = new FileNameToken
        {
            MetadataName = "cellserialnumber",
            DisplayName = Properties.Resources.Token_cellserialnumber,
            AlternativeDisplayName = FileTokenHelper.HolderDisplayName
        };

        public override List<FileNameToken> Tokens
        {
            get
            {
                // Users above HighEnd get the base Mercury token list without the cell serial
                // number token.
                if (App.UserLevel > UserLevel.HighEnd)
                {
                    return MercuryTokenList;
                }

                var tokens = MercuryTokenList;
                tokens.Add(CellSerialNumberToken);
                return tokens;
            }
        }
    }
}
