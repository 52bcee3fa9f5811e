/*
 * Holds the numeric codes that field values are compared against, plus the brushes used to colour
 * validation states. Codes are grouped by name prefix, and numbers repeat across groups, so a code
 * means something only next to the field that holds it. ObsoleteValue keeps a separate set of
 * codes under the Uut prefix.
 */
namespace XmlVifEditor
{
    using System.Windows.Media;

    internal sealed class Value
    {
        /// <summary>
        /// Upper limits for the two DFP counts, 255 and 15.
        /// </summary>
        public const long MaxDfpUsb2 = 0xFF;
        public const long MaxDfpUsb3 = 0xF;
        /// <summary>
        /// Yes and No are 1 and 0, so they can be compared directly with long field values.
        /// </summary>
        public const long Yes = 1;
        public const long No = 0;
        public const long PortProduct = 0;
        public const long Cable = 1;
        public const long Retimer = 2;
        public const long CertEndProduct = 0;
        public const long CertReference = 1;
        public const long CertSilicon = 2;
        public const long TypeA = 0;
        public const long TypeB = 1;
        public const long TypeC = 2;
        public const long TypeMicroAB = 3;
        public const long PdCons = 0;
        public const long PdConsProv = 1;
        public const long PdProvCons = 2;
        public const long PdProv = 3;
        public const long PdDRP = 4;
        public const long PdEMarker = 5;
        public const long SmSRC = 0;
        public const long SmSNK = 1;
        public const long SmDRP = 2;
        public const long BcNone = 0;
        public const long BcPortableDevice = 1;
        public const long BcChargingPort = 2;
        public const long BcBoth = 3;
        /// <summary>
        /// SpecRev codes start at 1, so a 0 matches neither revision.
        /// </summary>
        public const long SpecRev2 = 1;
        public const long SpecRev3 = 2;
        /// <summary>
        /// Pt codes overlap: PtPassiveCable, PtPsd and PtBrick are all 3, and PtPeripheral and
        /// PtHost are both 2. A Pt value can therefore be told apart only by the field it came
        /// from.
        /// </summary>
        public const long PtPassiveCable = 3;
        public const long PtActiveCable = 4;
        public const long PtEMarker = 6;
        public const long PtUndefined = 0;
        public const long PtHub = 1;
        public const long PtPeripheral = 2;
        public const long PtPsd = 3;
        public const long PtAma = 5;
        public const long PtHost = 2;
        public const long PtBrick = 3;
        public const long PtAmc = 4;
        public const long CttPassiveNoVConn = 0;
        public const long CttPassiveVConnReq = 1;
        public const long CttActiveOneEnd = 2;
        public const long CttActiveBothEnds = 3;
        public const long PsptAssured = 0;
        public const long PsptShared = 1;
        public const long HDUsb2 = 0;
        public const long HDUsb32Gen1x1 = 1;
        public const long HDUsb32Gen2x1 = 2;
        public const long HDUsb32Gen1x2 = 3;
        public const long HDUsb32Gen2x2 = 4;
        public const long StFixed = 0;
        public const long StBattery = 1;
        public const long StVariable = 2;
        public const long StPps = 3;
        public const long PdOcpOcr = 0;
        public const long PdOcpUvr = 1;
        public const long PdOcpBoth = 2;
        public const long UvTTValue = 0;
        public const long UvTTPercentage = 1;
        /// <summary>
        /// The Tbt3 codes run opposite to Yes and No, since Supported is 0 and NotSupported is 1.
        /// </summary>
        public const long Tbt3Supported = 0;
        public const long Tbt3NotSupported = 1;
        public const long Usb4Gen2 = 0;
        public const long Usb4Gen3 = 1;
        /// <summary>
        /// The only threshold in this class; every other member is an enumeration code.
        /// </summary>
        public const long PdChargerTotalSourceMinimum = 15000;
    };

    /// <summary>
    /// Uut codes 0 to 4 have the same numbers and name order as PdCons through PdDRP. UutCable and
    /// UutTypeCOnly extend past them.
    /// </summary>
    internal sealed class ObsoleteValue
    {
        public const long UutCons = 0;
        public const long UutConsProv = 1;
        public const long UutProvCons = 2;
        public const long UutProv = 3;
        public const long UutDrp = 4;
        public const long UutCable = 5;
        public const long UutTypeCOnly = 6;
    };

    /// <summary>
    /// NotSet and Constrained share DarkMagenta, so those two states look alike on screen.
    /// TextDefault copies the system control text colour once, when the static fields are
    /// initialized.
    /// </summary>
    public sealed class AppColors
    {
        public static readonly SolidColorBrush Bad = Brushes.Red;
        public static readonly SolidColorBrush Good = Brushes.Blue;
        public static readonly SolidColorBrush NotRequired = Brushes.Gray;
        public static readonly SolidColorBrush NotSet = Brushes.DarkMagenta;
        public static readonly SolidColorBrush Constrained = Brushes.DarkMagenta;
        public static readonly SolidColorBrush ListBoxSelectedBackground = Brushes.LightGray;
        public static readonly SolidColorBrush TextDefault = new SolidColorBrush(System.Windows.SystemColors.ControlTextColor);
        public static readonly SolidColorBrush TabItemNotRequired = Brushes.Green;
        public static readonly SolidColorBrush ToolTipDisabled = Brushes.DarkGreen;
    }
}
