/*
 * Decides whether the installed license is valid by reading license settings from the FLXPROFILE
 * table, rebuilding the expected key from them and a built-in seed, and comparing that key with
 * the stored LicenseCode. When the key matches, the licensed period in months must also be at
 * least the number of distinct month codes in documentbatches, which UsedMonths counts. The
 * constructor's connection string is the only shared state; IsValidLicense and UsedMonths each
 * open their own connection. Each failure path prints to the console and waits for Enter before
 * false is returned.
 */
using System;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;

namespace PelraNiaLicenseValidation
{
    public class LicenseValidation
    {

        private string _PelraNiaConnectionString;

        public LicenseValidation (string PelraNiaConnectionString)
        {

           _PelraNiaConnectionString= PelraNiaConnectionString;

        }

        /// <summary>
        /// Returns the count of distinct monthcode values in documentbatches; an aggregate without
        /// grouping yields one row, and 0 is kept if no row is read.
        /// </summary>
        int UsedMonths()
        {
            int usemonth = 0;

            SqlConnection PelraNiaConnection = new SqlConnection(_PelraNiaConnectionString);
            if (PelraNiaConnection.State == System.Data.ConnectionState.Closed)
            {
                PelraNiaConnection.Open();
            }

            SqlCommand cmd = PelraNiaConnection.CreateCommand();
            cmd.CommandText = "select count( distinct(monthcode)) USEDMONTH from documentbatches";
            cmd.CommandTimeout = 0;
            SqlDataReader drt = cmd.ExecuteReader();

            if (drt.HasRows)
            {
                while (drt.Read())
                {
                    usemonth= drt.GetInt32(0);
                }
            }
            drt.Close();


            return usemonth;

        }

        public bool IsValidLicense()
        {
            // Stays false unless the key matches and the period covers the used months.
            bool ret = false;

            // Defaults apply when a setting row is absent: 12 months, 5 users, and NA for the
            // licensee and the stored key.
            string licensed = "NA";
            string licjeyes = "LICENSE-SEED-PLACEHOLDER-00000";
            int moncover = 12;
            int usercount = 5;
            string newlickey = "NA";
            
            try
            {
                SqlConnection PelraNiaConnection = new SqlConnection(_PelraNiaConnectionString);
                if(PelraNiaConnection.State == System.Data.ConnectionState.Closed)
                {
                    PelraNiaConnection.Open();
                }

                SqlCommand cmd=  PelraNiaConnection.CreateCommand();
                cmd.CommandText = "select ltrim(rtrim(ITEM)) ITEM,ltrim(rtrim(description)) DESCRIPTION from FLXPROFILE where item in ('LicensedTo', 'LicenseCode', 'LicensedPeriod', 'LicensedUsers')";
                cmd.CommandTimeout = 0;
                SqlDataReader drt = cmd.ExecuteReader();

                if(drt.HasRows)
                {
                    while (drt.Read())
                    {
                        if (drt["ITEM"].ToString() == "LicensedTo")
                        {
                            licensed = drt["DESCRIPTION"].ToString();
                        }

                        if (drt["ITEM"].ToString() == "LicenseCode")
                        {
                            newlickey = drt["DESCRIPTION"].ToString();
                        }

                        if (drt["ITEM"].ToString() == "LicensedPeriod")
                        {
                            // A non-numeric value throws here and is caught below, so validation
                            // fails.
                            moncover = Convert.ToInt32(drt["DESCRIPTION"].ToString());
                        }

                        if (drt["ITEM"].ToString() == "LicensedUsers")
                        {
                            usercount = Convert.ToInt32(drt["DESCRIPTION"].ToString());
                        }


                    }

                }

                drt.Close();

                
                string vercode = "";
                string verstrings = "";
                     
                string keyx = licjeyes;

                int count;
                double verx = 0;
                double licnox = 0;
                // The seed's last five characters are parsed as a number that is added to form the
                // key's third part.
                licnox = Convert.ToDouble(keyx.Substring(keyx.Length - 5, 5));
                           
                // Joins the period's first digit, the user count, the licensee name, the user
                // count again and the period's last two digits. A period below 10 has no two
                // digits, so Substring throws and validation fails. With period 12, 5 users and
                // name AB C this gives 15AB C512, then 15ABC512 once spaces are removed.
                vercode = moncover.ToString().Substring(0, 1) + usercount.ToString() + licensed + usercount.ToString()+ moncover.ToString().Substring(moncover.ToString().Length - 2, 2);
                vercode = Regex.Replace(vercode, " ", "");

                
             
                for (count = 0; count <= vercode.Length - 1; count++)
                {
                    if (Strings.AscW(vercode.Substring(count, 1)) != 32)
                    {
                        
                        // Shifts each code up by moncover/12 in integer division and upper-cases
                        // it; for period 12 the shift is 1, so 15ABC512 becomes 26BCD623.
                        verstrings = verstrings + Convert.ToString(Strings.ChrW(Strings.AscW(vercode.Substring(count, 1)) + Convert.ToInt32(moncover/ 12))).ToUpper();

                    }
                }

                for (count = 1; count <= verstrings.Length; count++)
                {
                    // Adds each character's code and its mirror from the end, so every code is
                    // counted twice.
                    verx = verx + Strings.AscW(verstrings.Substring(count - 1, 1)) + Strings.AscW(verstrings.Substring(verstrings.Length - count, 1));
                }

                // Three dash-joined parts: verx; the first two digits of verx plus its last two,
                // times the period, minus period/12; and verx plus the seed number.
                string Currentlickey = verx.ToString() + "-" + ((float.Parse(verx.ToString().Substring(0, 2)) + float.Parse(verx.ToString().Substring(verx.ToString().Length - 2, 2))) * moncover - Convert.ToInt32(moncover / 12)).ToString() + "-" + (verx + licnox).ToString();

                int usedmonth =UsedMonths();

                if (Currentlickey == newlickey)
                {

                   
                    // Equal counts pass, so a 12-month license allows exactly 12 distinct month
                    // codes.
                    if (moncover >= usedmonth)
                    {
                        ret = true;
                    }
                    else
                    {
                        Console.WriteLine("PelraNia Licence Validation - FAIL");
                        Console.WriteLine("---------------------------------------------------------");
                        Console.WriteLine(string.Format("Licensed Period ={0}, Used Period= {1}", moncover, usedmonth));
                        // Blocks until a console line is entered, then falls through to return
                        // false.
                        Console.ReadLine();
                    }
                }
                else
                {
                    Console.WriteLine("PelraNia Licence Validation - FAIL");
                    Console.WriteLine("---------------------------------------------------------");
                    Console.WriteLine("Invalid License Key " + newlickey );
                    Console.ReadLine();

                }
            }
            catch (Exception ex)
            {
                // Reached by any exception from the connection, either query, a number conversion
                // or a Substring call.
                Console.WriteLine("PelraNia Licence Validation - FAIL");
                Console.WriteLine("---------------------------------------------------------");
                Console.WriteLine("Error "+ ex.Message);
               
                Console.ReadLine();
            }

            return ret;

        }

    }


}
