/*
 * Keeps a device's UI layout packed into sixteen 32-bit BitVector32 words and mirrors those words
 * as a 64-byte array for saving. The layout covers a main panel position with flags, three more
 * panel positions, and per-group filter fields. Section objects built once in the constructor fix
 * where each field sits, and every getter and setter reaches the words through them. Each public
 * setter changes the words and then calls ImplodeData, which stamps the version and rebuilds the
 * byte array. Assigning UiData goes the other way through ExplodeData, which reloads all sixteen
 * words from the supplied bytes.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using Daltetia.PodConst;

namespace Daltetia.StackLib
{
    public sealed class DeviceUiData
    {
        /// <summary>
        /// Written into the low four bits of word 0 on every ImplodeData call, so it has to stay
        /// within 0–15.
        /// </summary>
        private const int FILE_VERSION = 2;
        /// <summary>
        /// Group words start after the four panel-position words; groups 0–15 map two per word onto
        /// words 4–11.
        /// </summary>
        private const int FIRST_GROUP_VECT = 4;
        /// <summary>
        /// Upper clamp for every coordinate; 4095 is also the section maximum, so CreateSection
        /// gives each coordinate 12 bits.
        /// </summary>
        private const int MAX_XY = 4095;
        /// <summary>
        /// Sixteen words of four bytes each; ImplodeData reads exactly this many bytes back, and
        /// ExplodeData needs at least this many.
        /// </summary>
        private const int NUM_UI_BYTES = 64;
        private const int NUM_VECTORS = 16;
        /// <summary>
        /// Word 0 holds the version, the main position and the flags; it is also panel A's word
        /// (MOD_PANELA_POS_VECT is 0), so XPos/YPos and panel 0's location are the same bits.
        /// </summary>
        private const int PANEL_POS_VECT = 0;

        //
        // Panel Positions:
        //
        private const int MOD_PANELA_POS_VECT = 0;
        /// <summary>
        /// Panels B, C and D each own a word (1–3) with X in bits 0–11 and Y in bits 12–23; bits
        /// 24–31 of these words have no section.
        /// </summary>
        private const int MOD_PANELB_POS_VECT = 1;
        private const int MOD_PANELC_POS_VECT = 2;
        private const int MOD_PANELD_POS_VECT = 3;

        /// <summary>
        /// The working state; readonly fixes only the array reference, since ExplodeData replaces
        /// each element.
        /// </summary>
        private readonly BitVector32[] aBv = new BitVector32[NUM_VECTORS];
        /// <summary>
        /// Serialized copy of aBv, little-endian, word 0 first; every ImplodeData call replaces it
        /// with a new array, so a reference taken from UiData earlier does not see later changes.
        /// </summary>
        private byte[] abyUiData = new byte[NUM_UI_BYTES];

        private BitVector32.Section secExpanded;
        /// <summary>
        /// E sections cover the low 16 bits of a group word (even group indexes) and O sections the
        /// high 16 bits (odd indexes); both halves share one field layout.
        /// </summary>
        private BitVector32.Section secGroupInOutE;
        private BitVector32.Section secGroupInOutO;
        private BitVector32.Section secGroupLinkLawE;
        private BitVector32.Section secGroupLinkLawO;
        private BitVector32.Section secGroupModulesE;
        private BitVector32.Section secGroupModulesO;
        private BitVector32.Section secGroupParamCatE;
        private BitVector32.Section secGroupParamCatO;
        private BitVector32.Section secGroupPrimaryE;
        private BitVector32.Section secGroupPrimaryO;
        private BitVector32.Section secLaunched;
        private BitVector32.Section secSpare0_1;
        private BitVector32.Section secVersion;
        private BitVector32.Section secXPos;
        private BitVector32.Section secYPos;
        private BitVector32.Section secXPosB;
        private BitVector32.Section secYPosB;
        private BitVector32.Section secXPosC;
        private BitVector32.Section secYPosC;
        private BitVector32.Section secXPosD;
        private BitVector32.Section secYPosD;

        // ***************************************************
        public DeviceUiData()
        {
            // Construction never calls ImplodeData, so until a setter runs or UiData is assigned,
            // UiData is 64 zero bytes and FileVersion reads 0; words 12–15 get no sections and
            // change only through ExplodeData.
            for (int i = 0; i < NUM_VECTORS; i++)
            {
                aBv[i] = new BitVector32();
            }

            // Vector 0: Mod  position and related
            //
            // Section  size  Value  Bit Mask    Description
            secVersion = BitVector32.CreateSection(15);     // ( 0-3)     15 Version Number
            aBv[PANEL_POS_VECT][secVersion] = 0;
            // A section chained to the previous one starts right after it; a maximum of 15 takes 4
            // bits, 4095 takes 12, 1 takes 1 and 3 takes 2, so word 0 is filled exactly:
            // 4+12+12+1+1+2 = 32.
            secXPos = BitVector32.CreateSection(MAX_XY, secVersion);     // ( 4-15) 4096 X Pos
            aBv[PANEL_POS_VECT][secXPos] = 0;
            secYPos = BitVector32.CreateSection(MAX_XY, secXPos);    // (16-27) 4096 Y Pos
            aBv[PANEL_POS_VECT][secYPos] = 0;
            secLaunched = BitVector32.CreateSection(1, secYPos);      // (28)       1 UI Displayed 
            aBv[PANEL_POS_VECT][secLaunched] = 0;
            secExpanded = BitVector32.CreateSection(1, secLaunched);    // (29)       1 UI Dialog Expanded
            aBv[PANEL_POS_VECT][secLaunched] = 0;
            secSpare0_1 = BitVector32.CreateSection(3, secExpanded);      // (30-31)       3 Spares
            aBv[PANEL_POS_VECT][secSpare0_1] = 0;

            // Vector 1: Module Panel B position
            secXPosB = BitVector32.CreateSection(MAX_XY);     // ( 0-11) 4096 X Pos
            aBv[MOD_PANELB_POS_VECT][secXPosB] = 0;
            secYPosB = BitVector32.CreateSection(MAX_XY, secXPosB);     // (12-23) 4096 Y Pos
            aBv[MOD_PANELB_POS_VECT][secYPosB] = 0;

            // Vector 2: Module Panel C position
            secXPosC = BitVector32.CreateSection(MAX_XY);    // ( 0-11) 4096 X Pos
            aBv[MOD_PANELC_POS_VECT][secXPosC] = 0;
            secYPosC = BitVector32.CreateSection(MAX_XY, secXPosC);    // (12-23) 4096 Y Pos
            aBv[MOD_PANELC_POS_VECT][secYPosC] = 0;

            // Vector 3: Module Panel D position
            secXPosD = BitVector32.CreateSection(MAX_XY);    // ( 0-11) 4096 X Pos
            aBv[MOD_PANELD_POS_VECT][secXPosD] = 0;
            secYPosD = BitVector32.CreateSection(MAX_XY, secXPosD);    // (12-23) 4096 Y Pos
            aBv[MOD_PANELD_POS_VECT][secYPosD] = 0;

            // Vectors 4 - 11: Group (Task) module filters and related
            CreateGroupVectors();
        }

        // ***************************************************
        public int FileVersion => aBv[PANEL_POS_VECT][secVersion];

        // ***************************************************
        public bool PanelLaunched
        {
            get => ( aBv[PANEL_POS_VECT][secLaunched] > 0 );
            set
            {
                // Changes bit 28 only, then re-serializes so UiData and the flag agree.
                aBv[PANEL_POS_VECT][secLaunched] = ( value == true ) ? 1 : 0;
                ImplodeData();
            }
        }

        // ***************************************************
        public byte[] UiData
        {
            // Returns the live array, not a copy; writing into it changes the bytes but not the
            // words until an array is assigned back through the setter.
            get => abyUiData;
            set
            {
                // Keeps the caller's array as given, even if it is not 64 bytes long; only the
                // first 64 bytes are read, and the array stays until the next ImplodeData replaces
                // it.
                abyUiData = value;

                // Explode our member data from the new data
                ExplodeData();
            }
        }

        // ***************************************************
        public int XPos
        {
            get => aBv[PANEL_POS_VECT][secXPos];
            set
            {
                // Clamps into the 12-bit range before storing, e.g. 5000 becomes 4095 and -20
                // becomes 0; without it the section mask would keep only the low 12 bits, so 5000
                // would read back as 904.
                if ( value > MAX_XY )
                { value = MAX_XY; }

                if ( value < 0 )
                { value = 0; }

                aBv[PANEL_POS_VECT][secXPos] = value;

                // Put our data into a byte array to persist
                ImplodeData();
            }
        }

        // ***************************************************
        public int YPos
        {
            get => aBv[PANEL_POS_VECT][secYPos];
            set
            {
                // Same clamping as XPos, for bits 16–27 of word 0.
                if ( value > MAX_XY )
                { value = MAX_XY; }

                if ( value < 0 )
                { value = 0; }

                aBv[PANEL_POS_VECT][secYPos] = value;

                // Put our data into a byte array to persist
                ImplodeData();
            }
        }

        // ***************************************************
        public Point GetModulePanelLocation( uint? panelIndex )
        {
            // Panel 0 reads word 0's main position bits, so it returns the same point as XPos and
            // YPos; null or any index above 3 gives (0, 0), which looks the same as a stored
            // origin.
            switch ( panelIndex )
            {
            case 0:
                return new Point( aBv[MOD_PANELA_POS_VECT][secXPos], aBv[MOD_PANELA_POS_VECT][secYPos] );

            case 1:
                return new Point( aBv[MOD_PANELB_POS_VECT][secXPosB], aBv[MOD_PANELB_POS_VECT][secYPosB] );

            case 2:
                return new Point( aBv[MOD_PANELC_POS_VECT][secXPosC], aBv[MOD_PANELC_POS_VECT][secYPosC] );

            case 3:
                return new Point( aBv[MOD_PANELD_POS_VECT][secXPosD], aBv[MOD_PANELD_POS_VECT][secYPosD] );

            default:
                return new Point( 0, 0 );
            }
        }

        // ***************************************************
        public void SetModulePanelLocation( int panelIndex, int newPanelLocationX, int newPanelLocationY )
        {
            // Coordinates are clamped before the index is checked, so the same 0–4095 limits apply
            // to every panel.
            if ( newPanelLocationX > MAX_XY )
            { newPanelLocationX = MAX_XY; }

            if ( newPanelLocationX < 0 )
            { newPanelLocationX = 0; }

            if ( newPanelLocationY > MAX_XY )
            { newPanelLocationY = MAX_XY; }

            if ( newPanelLocationY < 0 )
            { newPanelLocationY = 0; }

            switch ( panelIndex )
            {
            case 0:
                aBv[MOD_PANELA_POS_VECT][secXPos] = newPanelLocationX;
                aBv[MOD_PANELA_POS_VECT][secYPos] = newPanelLocationY;
                break;

            case 1:
                aBv[MOD_PANELB_POS_VECT][secXPosB] = newPanelLocationX;
                aBv[MOD_PANELB_POS_VECT][secYPosB] = newPanelLocationY;
                break;

            case 2:
                aBv[MOD_PANELC_POS_VECT][secXPosC] = newPanelLocationX;
                aBv[MOD_PANELC_POS_VECT][secYPosC] = newPanelLocationY;
                break;

            case 3:
                aBv[MOD_PANELD_POS_VECT][secXPosD] = newPanelLocationX;
                aBv[MOD_PANELD_POS_VECT][secYPosD] = newPanelLocationY;
                break;

            default:
                // An unknown index leaves every word and the byte array unchanged.
                return;
            }

            // Put our data into a byte array to persist
            ImplodeData();
        }

        // ***************************************************
        public uint GetGroupModuleMemberships( int groupIndex )
        {
            uint uiMembersField = 0;

            // Accepts 0–15; the word is 4 + index / 2, so the eight group words 4–11 each carry
            // two groups.
            if ( groupIndex >= 0 && groupIndex < NUM_VECTORS )
            {
                // Odd indexes take the high half: group 5 reads bits 24–31 of word 6, and group 4
                // reads bits 8–15 of the same word.
                var secGroup = ( groupIndex & 0x01 ) > 0 ? secGroupModulesO : secGroupModulesE;
                uiMembersField = (uint)aBv[FIRST_GROUP_VECT + (groupIndex / 2)][secGroup];
            }

            // Returns 0 both for an out-of-range index and for a group with no members.
            return uiMembersField;
        }

        // ***************************************************
        public uint GetGroupParamCategories( int groupIndex )
        {
            if ( groupIndex >= 0 && groupIndex < NUM_VECTORS )
            {
                var secGroup = ( groupIndex & 0x01 ) > 0 ? secGroupParamCatO : secGroupParamCatE;
                return (uint)aBv[FIRST_GROUP_VECT + (groupIndex / 2)][secGroup];
            }

            // Out-of-range indexes read as 0, the same as an empty category field.
            return 0U;
        }

        // ***************************************************
        public bool GetGroupPrimary( int groupIndex )
        {
            if ( groupIndex >= 0 && groupIndex < NUM_VECTORS )
            {
                var secGroup = ( groupIndex & 0x01 ) > 0 ? secGroupPrimaryO : secGroupPrimaryE;
                return aBv[FIRST_GROUP_VECT + (groupIndex / 2)][secGroup] > 0;
            }

            return false;
        }

        // ***************************************************
        public void SetGroupModuleMemberships( int groupIndex, uint membersField )
        {
            // Out-of-range indexes change nothing and skip ImplodeData.
            if ( groupIndex >= 0 && groupIndex < NUM_VECTORS )
            {
                var secGroup = ( groupIndex & 0x01 ) > 0 ? secGroupModulesO : secGroupModulesE;
                // The cast keeps the bit pattern and the 8-bit section mask keeps only the low
                // byte, so 0x1FF is stored as 0xFF; the other half of the word is left as it was.
                aBv[FIRST_GROUP_VECT + (groupIndex / 2)][secGroup] = (int)membersField;

                // Persist our data into a byte array to 
                ImplodeData();
            }
        }

        // ***************************************************
        public void SetGroupParamCategories( int groupIndex, uint paramCat )
        {
            if ( groupIndex >= 0 && groupIndex < NUM_VECTORS )
            {
                var secGroup = ( groupIndex & 0x01 ) > 0 ? secGroupParamCatO : secGroupParamCatE;
                // Only 5 bits fit, so paramCat 33 is stored as 1.
                aBv[FIRST_GROUP_VECT + (groupIndex / 2)][secGroup] = (int)paramCat;

                // Persist our data into a byte array to 
                ImplodeData();
            }
        }

        // ***************************************************
        public void SetGroupPrimary( int groupIndex, bool primary )
        {
            if ( groupIndex >= 0 && groupIndex < NUM_VECTORS )
            {
                var secGroup = ( groupIndex & 0x01 ) > 0 ? secGroupPrimaryO : secGroupPrimaryE;
                aBv[FIRST_GROUP_VECT + (groupIndex / 2)][secGroup] = ( primary == true ) ? 1 : 0;

                // Persist our data into a byte array to 
                ImplodeData();
            }
        }

        // ***************************************************
        private void CreateGroupVectors()
        {
            // Eight words hold the sixteen groups, two per word.
            const int NUM_GROUP_BITVECTORS = NUM_VECTORS / 2;

            // 31 needs 5 bits and 255 needs 8, so each half is 5+1+1+1+8 = 16 bits and one word
            // holds two groups.
            const int NUM_GROUP_PARAM_CATEGORIES_E = 31;
            const int NUM_GROUP_MODULES_E = 255;

            // Every pass recreates identical sections, so the fields end up as after a single
            // pass; what changes per pass is the word being zeroed.
            for ( var i = 0; i < NUM_GROUP_BITVECTORS; i++ )
            {
                var ibv = FIRST_GROUP_VECT + i;

                // Group parameter categories (0 - 4)
                secGroupParamCatE = BitVector32.CreateSection(NUM_GROUP_PARAM_CATEGORIES_E);
                aBv[ibv][secGroupParamCatE] = 0;

                // Group primary (5)
                secGroupPrimaryE = BitVector32.CreateSection(1, secGroupParamCatE);
                aBv[ibv][secGroupPrimaryE] = 0;

                // Group Link Law (6)
                secGroupLinkLawE = BitVector32.CreateSection(1, secGroupPrimaryE);
                aBv[ibv][secGroupLinkLawE] = 0;

                // Group in/out parameter locked (7)
                secGroupInOutE = BitVector32.CreateSection(1, secGroupLinkLawE);
                aBv[ibv][secGroupInOutE] = 0;

                // Group modules (8 - 15)
                secGroupModulesE = BitVector32.CreateSection(NUM_GROUP_MODULES_E, secGroupInOutE);
                aBv[ibv][secGroupModulesE] = 0;

                // Group parameter categories (16 - 20)
                secGroupParamCatO = BitVector32.CreateSection(NUM_GROUP_PARAM_CATEGORIES_E, secGroupModulesE);
                aBv[ibv][secGroupParamCatO] = 0;

                // Group primary (21)
                secGroupPrimaryO = BitVector32.CreateSection(1, secGroupParamCatO);
                aBv[ibv][secGroupPrimaryO] = 0;

                // Group Link Law (22)
                secGroupLinkLawO = BitVector32.CreateSection(1, secGroupPrimaryO);
                aBv[ibv][secGroupLinkLawO] = 0;

                // Group in/out parameter locked (23)
                secGroupInOutO = BitVector32.CreateSection(1, secGroupLinkLawO);
                aBv[ibv][secGroupInOutO] = 0;

                // Group modules (24 - 31)
                secGroupModulesO = BitVector32.CreateSection(NUM_GROUP_MODULES_E, secGroupInOutO);
                aBv[ibv][secGroupModulesO] = 0;
            }
        }

        // ***************************************************
        private void ExplodeData()
        {
            // Any failure, such as a null array or fewer than 64 bytes, is logged and swallowed;
            // words read before the failure keep their new values and the rest keep their old
            // ones.
            try
            {
                using ( Stream memoryStream = new MemoryStream() )
                using ( var binaryReader = new BinaryReader( memoryStream ) )
                using ( var binaryWriter = new BinaryWriter( memoryStream ) )
                {
                    // Load the Byte array into our memory stream
                    binaryWriter.Write( abyUiData );

                    // Read back onto the stream header region for reading
                    memoryStream.Seek( 0L, SeekOrigin.Begin );

                    // Reads sixteen little-endian Int32 values in the order ImplodeData writes
                    // them; the version bits are loaded as stored, and FileVersion reports them
                    // until the next ImplodeData.
                    for ( var i = 0; i < NUM_VECTORS; i++ )
                    {
                        // Read the data from the memory stream
                        var readData = binaryReader.ReadInt32();

                        // Apply the Read data to our Internal bit-vector
                        aBv[i] = new BitVector32( readData );
                    }

                    // Flush the Binary Writer
                    binaryWriter.Flush();
                }
            }
            catch ( Exception ex )
            {
                LoggingProvider.Log( ex );
            }
        }

        // ***************************************************
        private void ImplodeData()
        {
            // Stamps FILE_VERSION into word 0 before writing, so data loaded with another version
            // is saved as version 2 on the first change.
            using ( Stream memoryStream = new MemoryStream() )
            using ( var binaryReader = new BinaryReader( memoryStream ) )
            using ( var binaryWriter = new BinaryWriter( memoryStream ) )
            {
                // Set the file version
                aBv[PANEL_POS_VECT][secVersion] = FILE_VERSION;

                // Sixteen four-byte writes give exactly NUM_UI_BYTES bytes, so ReadBytes fills a
                // full 64-byte array.
                for ( var i = 0; i < NUM_VECTORS; i++ )
                {
                    // Write this vector's data to the stream
                    binaryWriter.Write( aBv[i].Data );
                }

                // Read back onto the stream header region for reading
                memoryStream.Seek( 0L, SeekOrigin.Begin );

                // Read the byte data
                abyUiData = binaryReader.ReadBytes( NUM_UI_BYTES );

                // Flush the Binary Writer
                binaryWriter.Flush();
            }
        }
    }
}
