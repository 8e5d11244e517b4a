namespace Evritra.Vantage.Snapshot.Core.Security
{
    /// <summary>
    /// Location. This enum contains different types of locations
    /// </summary>
    public enum LocationEnum
    {
        ////Please keep these as clearly identifiable and unique numbers. Add additional countries at the end. 

        /// <summary>
        /// Australia
        /// </summary>
        AU = 12,

        /// <summary>
        /// Canada
        /// </summary>
        CA = 39,

        /// <summary>
        /// Ireland
        /// </summary>
        IE = 68,

        /// <summary>
        /// United Kingdom
        /// </summary>
        UK = 242,

        /// <summary>
        /// Denmark
        /// </summary>
        DK = 61,

        /// <summary>
        /// Germany
        /// </summary>
        DE = 94,

        /// <summary>
        /// United States
        /// </summary>
        US = 244,

        /// <summary>
        /// Spain
        /// </summary>
        ES = 217,

        /// <summary>
        /// Finland
        /// </summary>
        FI = 77,

        /// <summary>
        /// France
        /// </summary>
        FR = 84,

        /// <summary>
        /// Italy
        /// </summary>
        IT = 118,

        /// <summary>
        /// Japan
        /// </summary>
        JP = 122,

        /// <summary>
        /// Korea
        /// </summary>
        KR = 134,

        /// <summary>
        /// Norway
        /// </summary>
        NO = 177,

        /// <summary>
        /// Netherlands
        /// </summary>
        NL = 176,

        /// <summary>
        /// Poland
        /// </summary>
        PL = 191,

        /// <summary>
        /// Brazil
        /// </summary>
        BR = 32,

        /// <summary>
        /// Portugal
        /// </summary>
        PT = 193,

        /// <summary>
        /// Russia
        /// </summary>
        RU = 203,

        /// <summary>
        /// Sweden
        /// </summary>
        SE = 221,

        /// <summary>
        /// China
        /// </summary>
        CN = 45,

        /// <summary>
        /// Hong Kong
        /// </summary>
        HK = 104,

        /// <summary>
        /// Taiwan
        /// </summary>
        TW = 237,

        /// <summary>
        /// Unknown country
        /// </summary>
        Unknown = -1,
    }
}
