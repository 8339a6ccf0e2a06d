/*
 * Provides date conversions for the element reader. YyyyMmDd and ExtEpoch decode a five-character
 * packed epoch, one into yyyymmdd text and the other into a Julian date via juldat. juldat
 * converts between calendar date plus hours and Julian date in either direction, depending on its
 * flag. Zeit converts between calendar date, day of year and a week count from a fixed reference,
 * and flag 2 calls itself with flag 1. No state is kept between calls; results come back through
 * return values or ref parameters.
 */
using System;
using System.Linq;

namespace Mpc
{
    class Tools
    {
        /// <summary>
        /// The first letter J, K or L sets the century to 1900, 2000 or 2100 (any other letter
        /// leaves 0). Characters 1 and 2 give the year, character 3 the month and character 4 the
        /// day, with digits 0-9 and letters A onward standing for 10 and up. For example "K181A"
        /// gives 2018, month 1 and day 10, so 2018*100+1 = 201801, then *100+10 = "20180110".
        /// </summary>
        public String YyyyMmDd(String sIn)
        {
            long l = 0;
            int iJahr, iMon, iTag;
            if (sIn.StartsWith("J")) l = 1900;
            if (sIn.StartsWith("K")) l = 2000;
            if (sIn.StartsWith("L")) l = 2100;
            char cTag = Convert.ToChar(sIn.Substring(4, 1));
            char cMon = Convert.ToChar(sIn.Substring(3, 1));
            if (cTag <= '9')
                iTag = cTag - 48;
            else
                iTag = (cTag - 65 + 10);
            if (cMon <= '9')
                iMon = cMon - 48;
            else
                iMon = (cMon - 65 + 10);

            iJahr = Convert.ToInt16(sIn.Substring(1, 2));
            l = l + iJahr;
            l = l * 100 + iMon;
            l = l * 100 + iTag;

            return l.ToString("0");
        }
        /// <summary>
        /// Returns 0 for any input not exactly five characters long. Any first letter other than
        /// 'K' counts as the 1900s.
        /// </summary>
        public Double ExtEpoch(String cIn)
        {
            Double dEpoche = 0;
            int iJahr, iTag = 0, iMon = 0, wt = 0;
            Double dStd = 0.0;

            // For example "K181A" gives 10 January 2018 at 0 hours, so the result is that date's
            // Julian date at midnight, ending in .5.
            if (cIn.Length == 5)
            {
                iJahr = 1900;
                if (cIn.ElementAt(0) == 'K') iJahr = 2000;
                iJahr = iJahr + 10 * (cIn.ElementAt(1) - 48);
                iJahr = iJahr + (cIn.ElementAt(2) - 48);
                // Index 3 holds the month and index 4 the day.
                iMon = cIn.ElementAt(3) - 48;
                if (cIn.ElementAt(3) >= 65) iMon = cIn.ElementAt(3) - 65 + 10;
                iTag = cIn.ElementAt(4) - 48;
                if (cIn.ElementAt(4) >= 65) iTag = cIn.ElementAt(4) - 65 + 10;

                // Argument order in juldat is time, day, month, year.
                juldat(1, ref dStd, ref iTag, ref iMon, ref iJahr, ref dEpoche, ref wt);
            }
            return dEpoche;
        }
        //---------------------------------------------------------------
        public void juldat(int iflag, ref double time, ref int iday, ref int imonth, ref int iyear,
            ref double tjul, ref int iwt)
        {
            long itmp2, gc, jyear, jmonth, ia, itmp1, itmp3;
            if (iflag == 1) //kal -> jul
            {
                jyear = iyear; jmonth = imonth;
                // January and February count as months 13 and 14 of the previous year, so a leap
                // day falls at the end of the counted year.
                if (imonth <= 2)
                {
                    jyear = iyear - 1;
                    jmonth = imonth + 12;
                }
                long flag = 1;  /* flag is true if gregorian calendar */
                gc = -2;                /* number of century years elapsed, -2=default value for julian calendar */
                // Dates before 5 October 1582 keep gc at -2 and are treated as Julian calendar
                // dates.
                if ((iyear < 1582) || ((iyear == 1582) && (imonth < 10)) ||
                    ((iyear == 1582) && (imonth == 10) && (iday < 5)))
                    flag = 0;
                if (flag == 1)
                {
                    // For example jyear 1999 gives 4 - 19 = -15.
                    gc = jyear / 400 - jyear / 100;
                }

                /* Formel : s. NAO, S. 637 */
                tjul = (double)(long)(365.25 * jyear) +
                       (double)(long)(30.6001 * (jmonth + 1)) +
                       (double)gc + 1720996.5 + iday + (time / 24.0);

                // 0 stands for Monday; 2451545.0 gives 2451545.5 mod 7 = 5.5, so 5, a Saturday.
                iwt = (int)((tjul + 0.5) % 7.0);
            }
            else                 /* jul -> cal */
            {
                // For 2451545.0 the hours are 24 * 0.5 = 12, and the day number is 2451545.
                iwt = (int)((tjul + 0.5) % 7.0);
                time = 24.0 * ((tjul - 0.5) % 1.0);
                itmp2 = (long)(tjul + 0.5);
                // Day numbers below 2299161 skip the Gregorian century correction.
                if (itmp2 < 2299161)
                    ia = itmp2 + 1524;
                else
                {
                    itmp1 = (long)((itmp2 - 1867216.25) / 36524.25);
                    ia = itmp2 + itmp1 - (long)(0.25 * itmp1) + 1525;
                }
                itmp1 = (long)((ia - 122.1) / 365.25);
                itmp3 = (long)(365.25 * itmp1);
                jmonth = (long)((ia - itmp3) / 30.6001);
                iday = (int)(ia - itmp3 - (long)(30.6001 * jmonth) + (tjul + 0.5 - time / 24.0) % 1);
                // jmonth values 14 and 15 map back to January and February, and the year line
                // below then subtracts one more year for them.
                imonth = (int)(jmonth - 1 - 12 * (int)(jmonth / 14.0));
                iyear = (int)(itmp1 - 4715 - (long)((7 + imonth)
                    / 10.0));
            }

        }
        /// <summary>
        /// flag 0 turns a date into day of year and week number. flag 1 turns day of year into a
        /// date and week number, and also splits sec into hours, minutes and seconds. flag 2 turns
        /// week number and seconds back into a date. Two-digit years 80-99 become 19xx, all others
        /// 20xx.
        /// </summary>
        public void Zeit(int flag, ref int year, ref int month, ref int day,
                  ref int doy, ref int wn, ref int hour,
                  ref int min, ref double sec)
        {
            /* tage pro monat ohne schaltjahr ------------------------------*/
            int[] imonat = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
            int i, j;
            int ibezugsjahr = 1980;
            // With these values 1980, day of year 6, gives tage = 0 + 6 - 6 + 19 - 19 = 0, so week
            // 0 starts there.
            int tagverschiebung = 6;
            int minus = 0;

            if (year < 100)
            {
                if (year >= 80)
                    year = year + 1900;
                else
                    year = year + 2000;
            }

            long tage;
            switch (flag)
            {
                case 0:
                    //-------------------|=datum -> doy via wn|----------------------
                    if ((year % 4) == 0)   /* 29 tage im febr in schaltjahren        */
                        imonat[1] = 29;
                    i = 0;
                    doy = 0;          /* bestimmung der anzahl tage seit 1.1.          */
                    while (i < (month - 1))
                    {
                        doy = doy + imonat[i];
                        i++;
                    }
                    doy = (doy + day);
                    // The two truncated quarter terms add the leap days between the reference year
                    // and year.
                    tage = (long)((year - ibezugsjahr) * 365 + doy - tagverschiebung
                          + (int)((year - 1901) * 0.25)
                          - (int)((ibezugsjahr - 1901) * 0.25));
                    wn = (int)(tage / 7);
                    break;
                case 1:
                    //------------------|=doy -> datum via wn|---------------------------
                    day = doy;
                    month = 1;           /* doy ist der tag des jahres                    */
                    j = 0;
                    // j adds the leap day while February is tested. For example, day 60 of 2020
                    // leaves 29 after January, and 29 is not above 28 + 1, so the result is 29
                    // February.
                    while (day > (imonat[month - 1] + j))   // bestimmung des monats unter beruecksichtigung von
                    // schaltjahren
                    {
                        day = day - (imonat[month - 1] + j);
                        month = month + 1;
                        if (((month == 2) && ((year % 4) == 0)))
                            j = 1;
                        else
                            j = 0;
                    }

                    tage = (long)((year - ibezugsjahr) * 365 + doy - tagverschiebung
                          + (int)((year - 1901) * 0.25)
                          - (int)((ibezugsjahr - 1901) * 0.25));
                    wn = (int)(tage / 7.0);

                    // For example 3725.5 seconds give hour 1, min 2 and sec 5.5.
                    sec = sec % 86400.0;
                    hour = (int)(sec / 3600.0);
                    sec = sec % 3600;
                    min = (int)(sec / 60.0);
                    sec = sec % 60.0;
                    break;
                case 2:
                    //------------------|=datum&doy  <- wn|-----------------------------
                    if (sec < 0)             /* wenn sec negativ, dann +30 sec   */
                    {
                        minus = 1;
                        sec = sec + 30.0;
                    }
                    tage = (long)(wn * 7 + (sec / 86400.0) + tagverschiebung - 1.0);
                    long y = (long)(tage / 365.25);
                    year = (int)(ibezugsjahr + y);
                    doy = (int)(tage - 365.25 * y + 1.0);
                    Zeit(1, ref year, ref month, ref day, ref doy, ref wn, ref hour,
                          ref min, ref sec);
                    if (minus != 0)
                        sec = sec - 30.0;
                    break;
                default:
                    break;
            }
            // A rounding carry moves into minutes and hours, but never into the day.
            if (sec == 60.0)
            {
                sec = 0.0;
                min = min + 1;
            }
            if (min == 60)
            {
                min = 0;
                hour = hour + 1;
            }
            imonat[1] = 28;         /* Variable imonat gleich wieder auf 28 setzen !!! */

        }
    }
}
