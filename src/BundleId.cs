/*
 * Numbers the kinds of data bundle, from a single component to lists of routers, PDOs and SVIDs.
 */
using System.Xml.Serialization;


namespace XmlVifEditor
{
    public enum BundleId
    {
        /// <summary>
        /// Zero, so a default-initialised BundleId reads as Unassigned.
        /// </summary>
        Unassigned = 0,

        Component = 1,

        USB4RouterList = 2,

        PCIeEndpointList = 3,

        SrcPdoList = 4,

        SnkPdoList = 5,

        SOPSVIDList = 6,
        
        SOPSVIDModeList = 7,

        CableSVIDList = 8,

        CableSVIDModeList = 9
    }
}
