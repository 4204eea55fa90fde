/*
 * Uses reflection over enum fields to support lists and lookups. Each method reads a member's
 * BrowsableAttribute to hide entries marked not browsable, and its DescriptionAttribute to get
 * display text. GetValues builds the list shown to users, GetValue maps a chosen description back
 * to the enum value, and GetDescription maps an enum value to its text. Only the first attribute
 * of each kind on a field is consulted.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Windows;

namespace AutotuningModule
{
    public class EnumerationManager
    {
        public static Array GetValues(Type enumeration)
        {
            Array enums = Enum.GetValues(enumeration);

            ArrayList al = new ArrayList();
            // The result mixes strings and enum values: for members A with description "Fast" and
            // B without one, it returns {"Fast", B}. Members without a BrowsableAttribute are
            // included.
            foreach (Enum val in enums)
            {
                FieldInfo fi = enumeration.GetField(val.ToString());
                if (fi != null)
                {
                    BrowsableAttribute[] ba = fi.GetCustomAttributes(typeof(System.ComponentModel.BrowsableAttribute), true)
                        as BrowsableAttribute[];
                    if (ba.Length == 0 || ba[0].Browsable)
                    {
                        DescriptionAttribute[] da = fi.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), true)
                            as DescriptionAttribute[];
                        if (da.Length != 0)
                            al.Add(da[0].Description);
                        else
                            al.Add(val);
                    }
                }
            }
            return al.ToArray();
        }

        /// <summary>
        /// The match is an exact, case-sensitive comparison of the description string. Members
        /// without a DescriptionAttribute can never be returned, and null is returned when nothing
        /// matches.
        /// </summary>
        public static Object GetValue(Type enumeration, String description, bool checkBrowsable = true)
        {
            foreach (Enum val in Enum.GetValues(enumeration))
            {
                FieldInfo fi = enumeration.GetField(val.ToString());

                if (fi != null)
                {
                    // When checkBrowsable is true, members marked Browsable(false) are skipped
                    // even if their description matches.
                    if (checkBrowsable)
                    {
                        BrowsableAttribute[] ba = fi.GetCustomAttributes(typeof(System.ComponentModel.BrowsableAttribute), true)
                            as BrowsableAttribute[];
                        if (ba.Length != 0)
                        {
                            if (!ba[0].Browsable)
                                continue;
                        }
                    }

                    DescriptionAttribute[] da = fi.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), true)
                        as DescriptionAttribute[];

                    if (da.Length != 0)
                        if (da[0].Description.Equals(description))
                            return val;
                }
            }
            return null;
        }

        /// <summary>
        /// The member is found by comparing names. The result is null if the member has no
        /// description, or if it is hidden and checkBrowsable is true.
        /// </summary>
        public static String GetDescription(Type enumeration, Enum value, bool checkBrowsable = true)
        {
            foreach (Enum val in Enum.GetValues(enumeration))
            {
                if (val.ToString().Equals(value.ToString()))
                {
                    FieldInfo fi = enumeration.GetField(val.ToString());
                    if (fi != null)
                    {
                        if (checkBrowsable)
                        {
                            BrowsableAttribute[] ba = fi.GetCustomAttributes(typeof(System.ComponentModel.BrowsableAttribute), true)
                                as BrowsableAttribute[];
                            if (ba.Length != 0)
                            {
                                if (!ba[0].Browsable)
                                    continue;
                            }
                        }

                        DescriptionAttribute[] da = fi.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), true)
                            as DescriptionAttribute[];

                        if (da.Length != 0)
                            return da[0].Description;
                    }
                }
            }
            return null;
        }
    }
}
