/*
 * Builds a grouped address tree and tells whether the caller's cached copy is still current.
 * GetAddress first tags each AddressBar row with a bucket label, which GetCharSpellCode derives
 * from the row's ProvinceID. It then nests the rows as bucket → province → city → county, sorting
 * each level. The tree is serialized to JSON and hashed with Md5Encrypt, and the hash is compared
 * with the version the caller supplied. The result holds the tree, a needUpdate flag and the new
 * hash, which the caller can send back on its next call.
 */
using Allevik.FrameWorkCore.Encrypt;
using Allevik.FrameWorkCore.JsonEx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// One flat address row. GetAddress overwrites CodeID with the province's bucket label, and
    /// uses the other IDs both as grouping keys and as display text.
    /// </summary>
    public class AddressBar
    {
        public string CodeID { get; set; }
        public string ProvinceID { get; set; }
        public string CountryCode3ID { get; set; }
        public string CityID { get; set; }
        public string CountyID { get; set; }
    }
    public class AddressBuilder
    {
        /// <summary>
        /// 根据字母 返回对应的分段字母
        /// </summary>
        public static string GetCharSpellCode(string CnChar)
        {
            // Only the first character is classified. The input must be non-null and non-empty,
            // since an empty string leaves ZW with no bytes and ZW[0] is then out of range.
            if (CnChar.Length > 1)
            {
                CnChar = CnChar.Substring(0, 1);
            }
            long iCnChar;

            // GB2312 uses one byte for ASCII characters and two for the characters it encodes
            // beyond them, which is how the ZW.Length == 1 test separates letters from the rest.
            byte[] ZW = Encoding.GetEncoding("GB2312").GetBytes(CnChar);

            if (ZW.Length == 1)
            {
                switch (CnChar.ToUpper())
                {
                    case "A":
                    case "B":
                    case "C":
                    case "D":
                    case "E":
                    case "F":
                    case "G":
                        return "A-G";
                    case "H":
                    case "J":
                    case "K":
                        return "H-K";
                    case "L":
                    case "M":
                    case "N":
                    case "O":
                    case "P":
                    case "Q":
                    case "R":
                    case "S":
                        return "L-S";
                    case "T":
                    case "U":
                    case "V":
                    case "W":
                    case "X":
                    case "Y":
                    case "Z":
                        return "T-Z";
                    default:
                        return CnChar.ToUpper();
                }
            }

            int i1 = (short)(ZW[0]);

            int i2 = (short)(ZW[1]);

            // Combines the two bytes into one code. For example, bytes 176 and 161 give
            // 176*256+161 = 45217, the lowest value of the first A-G range.
            iCnChar = i1 * 256 + i2;

            // This character is forced to 45217, so it always lands in the A-G bucket whatever its
            // GB2312 bytes are.
            if (CnChar == "重")
            {
                iCnChar = 45217;
            }
            //depending on matching range CnChar returns the corresponding letter

            if ((iCnChar >= 45217 && iCnChar <= 45252) ||

            (iCnChar >= 45253 && iCnChar <= 45760) ||

            (iCnChar >= 45761 && iCnChar <= 46317) ||

            (iCnChar >= 46318 && iCnChar <= 46825) ||

            (iCnChar >= 46826 && iCnChar <= 47009) ||

            (iCnChar >= 47010 && iCnChar <= 47296) ||

            (iCnChar >= 47297 && iCnChar <= 47613))

                return "A-G";

            if ((iCnChar >= 47614 && iCnChar <= 48118) ||

            (iCnChar >= 48119 && iCnChar <= 49061) ||

            (iCnChar >= 49062 && iCnChar <= 49323))

                return "H-K";

            if ((iCnChar >= 49324 && iCnChar <= 49895) ||

            (iCnChar >= 49896 && iCnChar <= 50370) ||

            (iCnChar >= 50371 && iCnChar <= 50613) ||

            (iCnChar >= 50614 && iCnChar <= 50621) ||

            (iCnChar >= 50622 && iCnChar <= 50905) ||

            (iCnChar >= 50906 && iCnChar <= 51386) ||

            (iCnChar >= 51387 && iCnChar <= 51445) ||

            (iCnChar >= 51446 && iCnChar <= 52217))

                return "L-S";

            // A code outside every listed range falls through to the empty string, and that empty
            // string becomes a group key of its own in GetAddress. This covers anything below
            // 45217, from 53641 to 53688, or above 55289.
            if ((iCnChar >= 52218 && iCnChar <= 52697) ||

            (iCnChar >= 52698 && iCnChar <= 52979) ||

            (iCnChar >= 52980 && iCnChar <= 53640) ||

            (iCnChar >= 53689 && iCnChar <= 54480) ||

            (iCnChar >= 54481 && iCnChar <= 55289))

                return "T-Z";

            else return "";
        }

        public static object GetAddress(List<AddressBar> address, string version = "")
        {
            // Changes CodeID on the caller's own objects. Every ProvinceID must be non-null, or
            // GetCharSpellCode fails on its Length check.
            foreach (var a in address)
            {
                a.CodeID = GetCharSpellCode(a.ProvinceID);
            }

            // Buckets, provinces and cities are grouped, so each key appears once. Rows with a
            // null CityID are dropped at the city level, and a province with only such rows gets
            // an empty items list. Counties are filtered and sorted but not grouped, so a CountyID
            // repeated under one city appears once per row.
            var newAddress = address.OrderBy(m => m.CodeID)
                .GroupBy(m => m.CodeID)
                .Select(code => new
                {
                    id = code.Key,
                    items = code.OrderBy(m => m.ProvinceID).GroupBy(m => m.ProvinceID)
                            .Select(province => new
                            {
                                id = province.Key,
                                text = province.Key,
                                items = province.OrderBy(m => m.CityID).Where(m => m.CityID != null).GroupBy(m => m.CityID)
                                            .Select(city => new
                                            {
                                                id = city.Key,
                                                text = city.Key,
                                                items = city.OrderBy(m => m.CountyID).Where(m => m.CountyID != null)
                                                            .Select(county => new
                                                            {
                                                                id = county.CountyID,
                                                                text = county.CountyID
                                                            })
                                            })
                            })
                })
                .ToList();

            var update = true;

            //检测下本地版本文件是否已经最新
            var newVersion = Md5Encrypt.Md5EncryptString(newAddress.JsonSerializer(false));
            // The hash is always taken over the full tree before this check, so version in the
            // result is current. Only an exact match with a non-empty caller version suppresses
            // the areas payload.
            if (!string.IsNullOrEmpty(version))
            {
                if (version == newVersion)
                {
                    update = false;
                    // Leaves the unchanged tree out of the response while version still carries
                    // the hash.
                    newAddress = null;
                }
            }

            // The property names areas, needUpdate and version are what a JSON consumer of this
            // object sees.
            object returnResult = new { areas = newAddress, needUpdate = update, version = newVersion };
            return returnResult;
        }
    }
}
