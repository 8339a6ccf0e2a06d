/*
 * Reads a whitespace-separated orbital element list in one of two layouts, asteroid by default or
 * comet with -kom. For each entry that passes the brightness, status, name, number and
 * perihelion-year filters, it writes one small key=value element file. Main first turns the
 * arguments into filter state, then scans the file line by line, splitting each long line into a
 * fresh Objekt whose WriteEphFile builds the output name and writes the file. Tools supplies the
 * packed-epoch decoding and the calendar-to-Julian-date conversion used for the epochs.
 */
using System;
using System.Text;
using System.IO;
using System.Globalization;

namespace Mpc
{
    class Program
    {
        /// <summary>
        /// Ends in one of three ways: after scanning the file, early when Esc is pressed, or by
        /// printing usage when the input path does not name an existing file. Output files are
        /// created in the current working directory.
        /// </summary>
        static void Main(string[] args)
        {
            // Counts the element files written so far; it is used both in the closing message and
            // on the Esc exit.
            int iZ = 0;
            // jahr keeps the perihelion year of the last comet line parsed, and the -jahr filter
            // compares against it.
            int jahr = 0; int monat = 0; int tag = 0; int iWt = 0;
            string cIn = ""; string cName = ""; bool bInit = false; 
            bool bKom = false;
            bool bFound = false;
            // Brightness limit: entries whose mag is greater than or equal to it are dropped, so
            // the default 8.0 keeps 7.9 but not 8.0.
            double mag = 8.0;
            double dZeit = 0;
            double dEpoch = 0;
            // While true, entries whose nStatus is not 0 are dropped; -nostat sets it false and
            // turns that filter off.
            bool bAll = true;
            int iJahr = 0; int iObj = 0;
            bool bFoundObj = false;
            
            Tools MyTools = new Tools();

            // Any argument not starting with '-' or '+' is taken as the input path, so if several
            // are given the last one wins.
            foreach (string z in args)
            {
                if (z == "?")
                {
                    Usage();
                    return;
                }
                if (z[0] == '-')
                {
                    if (z == "-kom") bKom = true;
                    if (z == "-nostat") bAll = false;
                    if (z.Length > 4)
                    {
                        // For example "-mag10" leaves "10", giving a limit of 10.0.
                        if (z.Substring(0, 4) == "-mag") mag = Convert.ToDouble (z.Substring(4));
                        // For example "-jahr2018" gives 2018; the default 0 disables the year
                        // filter.
                        if (z.Substring(0, 5) == "-jahr") iJahr = Convert.ToInt32(z.Substring(5));
                    }
                }
                else if (z[0] == '+')
                { if (z.Length > 1)
                    {
                        // "++433" selects entry number 433, while "+C/2012_S1" becomes the name
                        // part "C/2012 S1", because underscores in the argument stand for spaces.
                        if (z[1] == '+')
                        {
                            iObj = Convert.ToInt32(z.Substring(2));
                        }
                        else
                        {
                            cName = z.Substring(1);
                            cName = cName.Replace('_', ' ');
                        }
                    }
                 }
                else
                    cIn = z ;
            }
  
            // Parsing with en-GB makes '.' the decimal separator for every number read from the
            // file, whatever the system culture is.
            CultureInfo ci = new CultureInfo("en-GB");

            if (System.IO.File.Exists(cIn))
            {
                string[] lines = System.IO.File.ReadAllLines(cIn);
                // The comet layout is parsed from the first line. The asteroid layout waits for
                // the dashed separator line.
                if (bKom) bInit = true;
                
                foreach (string line in lines)
                {
                    // Lines of 60 characters or fewer are never parsed as entries; before parsing
                    // has started, lines are only checked for the separator.
                    if (bInit == true && line.Length > 60)
                    {
                        // Splitting on an empty separator array splits on whitespace, and
                        // RemoveEmptyEntries collapses runs of spaces, so the indexes count fields
                        // rather than columns. Names contain spaces and are therefore cut by fixed
                        // column instead.
                        string[] aLine = line.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
                        // Every line starts as a match; the filters below can only clear this
                        // flag.
                        bFound = true;
                        Objekt sObj = new Objekt();

                        // An upper bound above 10 means at least 12 fields.
                        if (bKom && aLine.GetUpperBound(0)> 10)
                        {
                            // A line whose second field has three characters or fewer keeps the
                            // constructor defaults, and its mag of 99.99 then fails the brightness
                            // filter unless the limit is above 99.99.
                            if (aLine[1].Length > 3)
                            {
                                jahr = int.Parse(aLine[1]);
                                monat = int.Parse(aLine[2]);
                                dZeit = double.Parse(aLine[3], ci);
                                // The day field carries a fraction: 15.25 gives tag 15 and dZeit
                                // 6.0 hours, which is the form juldat expects.
                                tag = (int)(dZeit);
                                dZeit = 24.0 * (dZeit - tag);
                                // Flag 1 converts calendar date and hours to a Julian date in
                                // dEpoch; the weekday result in iWt is not read afterwards.
                                MyTools.juldat(1, ref dZeit, ref tag, ref monat, ref jahr, ref dEpoch, ref iWt);
                                sObj.T = dEpoch;
                                sObj.q = double.Parse(aLine[4], ci);
                                sObj.e = double.Parse(aLine[5], ci);
                                // The semi-major axis is derived only for elliptic orbits, for
                                // example q 0.5 and e 0.75 give a = 2.0. For e of 1 or more, a
                                // keeps its 99.99 default and no a line is written.
                                if (sObj.e < 1.0)
                                    sObj.a = sObj.q / (1.0 - sObj.e);
                                sObj.omega = double.Parse(aLine[6], ci);
                                sObj.knoten = double.Parse(aLine[7], ci);
                                sObj.inkl = double.Parse(aLine[8], ci);
                                sObj.mag = double.Parse(aLine[10], ci);
                                // The name is taken from 50 fixed columns starting at 102, so the
                                // line must be at least 152 characters long or Substring throws.
                                sObj.cName = line.Substring (102,50);
                                sObj.cName = sObj.cName.TrimEnd(' ');
                                // Comets get status 0, so the status filter never drops them.
                                sObj.nStatus = 0;
                                sObj.bKomet = true;
                                // A designation such as "0001P" yields Nr 1 once the trailing P is
                                // removed; other designations keep Nr 0 and can only be selected
                                // by name.
                                if (aLine[0].StartsWith("0") && aLine[0].EndsWith("P"))
                                    sObj.Nr = int.Parse(aLine[0].Substring(0, aLine[0].Length - 1));
                                sObj.cEpoche = aLine[9];
                            }
                        }
                        else
                        {
                            // The asteroid layout needs at least 24 fields. Field 1 is the
                            // magnitude, field 3 the packed epoch and field 10 the semi-major
                            // axis.
                            if (!bKom && aLine.GetUpperBound(0) > 22)
                            {
                                sObj.mag = double.Parse(aLine[1], ci);
                                // The packed epoch is decoded twice: here as yyyymmdd text and
                                // further down as a Julian date.
                                sObj.cEpoche = MyTools.YyyyMmDd(aLine[3]);
                                sObj.M = double.Parse(aLine[4], ci);
                                sObj.omega = double.Parse(aLine[5], ci);
                                sObj.knoten = double.Parse(aLine[6], ci);
                                sObj.inkl = double.Parse(aLine[7], ci);
                                sObj.e = double.Parse(aLine[8], ci);
                                sObj.a = double.Parse(aLine[10], ci);
                                // For example "0000" gives status 0 and passes the status filter.
                                // A field not starting with '0' leaves the default -1, which fails
                                // it while that filter is on.
                                if (aLine[11].StartsWith("0"))
                                    sObj.nStatus = int.Parse(aLine[11], ci);
                                // A number written as "(433)" becomes Nr 433; without parentheses
                                // Nr stays 0.
                                if (aLine[21].StartsWith("(") && aLine[21].EndsWith(")"))
                                    sObj.Nr = int.Parse(aLine[21].Substring(1, aLine[21].Length - 2 ));
                                // The asteroid name is cut from 19 fixed columns starting at 175.
                                sObj.cName = line.Substring(175, 19);
                                sObj.cName = sObj.cName.TrimEnd(' ');
                                sObj.Epoch = MyTools.ExtEpoch(aLine[3]);
                            }
                        }
                        // The filters are applied in order and only clear bFound. A name or number
                        // match also sets bFoundObj, which ends the file scan once that entry is written.
                        if (sObj.mag >= mag) bFound = false;
                        if (bAll && sObj.nStatus != 0) bFound = false;
                        // The test is a case-sensitive substring match, so "+PANSTAR" selects
                        // every name containing PANSTAR.
                        if (cName != "")
                        {
                            if (sObj.cName.IndexOf(cName) < 0)
                                bFound = false;
                            else
                                bFoundObj = true;
                        }
                        // The year filter applies to comets only, and compares against the year
                        // parsed from the current comet line.
                        if (sObj.bKomet && iJahr > 0 && jahr != iJahr) bFound = false;
                        if (iObj > 0)
                        {
                            if (iObj != sObj.Nr)
                                bFound = false;
                            else
                                bFoundObj = true;
                        }
                        // The raw input line is echoed before its element file is written.
                        if (bFound)
                        {
                            Console.WriteLine(line);
                            sObj.WriteEphFile();
                            iZ++;
                            // KeyAvailable does not block, so the scan runs on until a key is
                            // pressed. Esc (27) stops it with the count written so far; any other
                            // key is read and ignored.
                            if (Console.KeyAvailable)
                            {
                                var key = Console.ReadKey();
                                if (key.KeyChar == 27)
                                {
                                    Console.WriteLine(iZ.ToString() + " Dateien geschrieben");
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Only a line starting with ten dashes switches parsing on, and it stays
                        // on for the rest of the file.
                        if (line.Length >= 10 && line.Substring(0,10 ) == "----------") 
                            bInit = true;
                    }
                    // A "+Name" or "++n" match stops at the first matching entry that passes the
                    // other filters, even if later entries would also match.
                    if (bFoundObj && bFound) break; 
                }
                // Counts of 0 and 1 both use the singular wording.
                if (iZ > 1 )
                    Console.WriteLine(iZ.ToString() + " Dateien geschrieben");
                else
                    Console.WriteLine(iZ.ToString() + " Datei geschrieben");
                return;
            
            }

            Usage();
            return;
        
        }
        /// <summary>
        /// Prints the argument summary and examples in German.
        /// </summary>
        private static void Usage()
        {
            Console.WriteLine("");
            Console.WriteLine("  MPC.EXE: Lesen der MPC Kleinplaneten- und Kometendatei");
            Console.WriteLine("  Lorlenia 16.12.2017");
            Console.WriteLine("  Quelldatei Kleinplaneten:");
            Console.WriteLine("    http://www.minorplanetcenter.org/iau/MPCORB/MPCORB.DAT");
            Console.WriteLine("  Quelldatei Kometen:");
            Console.WriteLine("    http://www.minorplanetcenter.net/iau/Ephemerides/Comets/Soft00Cmt.txt");
            Console.WriteLine("");
            Console.WriteLine("  Argumente:");
            Console.WriteLine("    xxxx    Name der Eingabe-Datei");
            Console.WriteLine("    -mag..  nur Objekte heller als mag (8.0)");
            Console.WriteLine("    -nostat Status 0 in Liste ignorieren");
            Console.WriteLine("    -jahr.. nur Kometen mit diesem Jahr des Periheldurchgangs");
            Console.WriteLine("    -kom    Kometendatei lesen");
            Console.WriteLine("    +Name   nur Objekte mit diesem Namensteil ('_' -> ' ')");
            Console.WriteLine("    ++..    nur Objektnummer .. laden");
            Console.WriteLine("");
            Console.WriteLine("  Beispiele:");
            Console.WriteLine("     mpc MPCORB.DAT -mag10");
            Console.WriteLine("     mpc Soft00Cmt.txt -kom -mag8 +PANSTAR");
        }
    }

    /// <summary>
    /// Holds one parsed entry's orbital elements and writes them out as an element file.
    /// </summary>
    class Objekt
    {
        public string cName { get; set; }
        public string cEpoche { get; set; }
        public double Epoch { get; set; }
        public double M { get; set; }
        public double omega { get; set; }
        public double knoten { get; set; }
        public double inkl { get; set; }
        public double e { get; set; }
        /// <summary>
        /// 99.99 is the marker for "no semi-major axis", and WriteEphFile omits the a line when it
        /// is set.
        /// </summary>
        public double a { get; set; }
        public double q { get; set; }
        public double Durchkm { get; set; }
        public double T { get; set; }
        /// <summary>
        /// The default 99.99 fails the brightness filter for any limit up to 99.99.
        /// </summary>
        public double mag { get; set; }
        /// <summary>
        /// -1 means the status field was absent or not recognised.
        /// </summary>
        public int nStatus { get; set; }
        public bool bKomet { get; set; }
        public double Masse { get; set; }
        /// <summary>
        /// 0 means no number; WriteEphFile then omits the Nr line.
        /// </summary>
        public int Nr { get; set; }

        /// <summary>
        /// One lookup row: a name fragment, a diameter, a mass (0 when unknown, so no Ma line) and
        /// whether the row applies to comets.
        /// </summary>
        public struct oDM
        {
            public oDM(string cIn, double dDm, double dMass, bool bKom)
            {
                cObj = cIn;
                dDurchm = dDm;
                dMasse = dMass;
                bIsKom = bKom;
            }
            public string cObj;
            public double dDurchm;
            public double dMasse;
            public bool bIsKom;
        }

        /// <summary>
        /// Rows whose key begins with "+" only match at the start of the name, because WriteEphFile
        /// searches in "+" plus the name. For example "+1P/" matches "+1P/..." but not "+21P/...".
        /// Every row is checked, so the last match wins; for the key listed twice, 4.0 replaces 5.
        /// </summary>
        public Objekt.oDM[] pDurchmesser = new Objekt.oDM[] {
                    new oDM("Pluto",2370.0,1.303e22,false),
                    new oDM("Vesta",578.0,2.742e20,false),
                    new oDM("Pallas",582.0,2.19e20,false),
                    new oDM("Ceres",975.0,1.17e21,false),
                    new oDM("Hygiea",407.0,0.0,false),
                    new oDM("Davida",326.0,0.0,false),
                    new oDM("Interamnia",317.0,0.0,false),
                    new oDM("Europa",300.0,0.0,false),
                    new oDM("Hektor",370.0,0.0,false),
                    new oDM("Juno",290.0,0.0,false),
                    new oDM("Sylvia",261.0,0.0,false),
                    new oDM("Euphrosyne",256.0,0.0,false),
                    new oDM("Eunomia",255.0,0.0,false),
                    new oDM("Psyche",253.0,0.0,false),
                    new oDM("Cybele",237.0,0.0,false),
                    new oDM("Metis",235.0,0.0,false),
                    new oDM("Bamberga",229.0,0.0,false),
                    new oDM("Themis",228.0,0.0,false),
                    new oDM("BK515",0.25,0.0,false),
                    new oDM("+1P/",15.3,0.0,true),
                    new oDM("+2P/",4.8,0.0,true),
                    new oDM("+9P/",6,0.0,true),
                    new oDM("+10P/",10.6,0.0,true),
                    new oDM("+17P/",3.4,0.0,true),
                    new oDM("+19P/",8,0.0,true),
                    new oDM("+21P/",2,0.0,true),
                    new oDM("+67P/",4,0.0,true),
                    new oDM("+73P/",1,0.0,true),
                    new oDM("+81P/",4,0.0,true),
                    new oDM("+103P/",1.6,0.0,true),
                    new oDM("+109P/",26,0.0,true),
                    new oDM("+C/1995 O1",40,0.0,true),
                    new oDM("+C/2012 S1",5,0.0,true),
                    new oDM("+C/1996 B2",0.1,0.0,true),
                    new oDM("+C/2006 P1",20,0.0,true),
                    new oDM("Austin",10,0.0,true),
                    new oDM("+C/2014 Q2",0.1,0.0,true),
                    new oDM("+C/2011 W3",0.5,0.0,true),
                    new oDM("+C/2001 A2",1.0,0.0,true),
                    new oDM("+D/1993 F2",4.0,0.0,true),
                    new oDM("+C/2011 L4",4.0,0.0,true),
                    new oDM("+C/2012 S1",4.0,0.0,true)
        };

        /// <summary>
        /// These defaults act as markers for missing data, which the filters and the writer test
        /// against.
        /// </summary>
        public Objekt()
        {
            bKomet = false;
            cName = "";
            nStatus = -1;
            mag = 99.99;
            a = 99.99;
            Durchkm = 0.0;
            Masse = 0.0;
            Nr = 0;
        }
        public void WriteEphFile()
        {
            int iSym;
            string cAus, cTeilName;
            // cName is rewritten in place into the file-name form, so the original is kept both
            // for the lookup and for the first output line.
            string cOrigName = cName;
            // A '/' cannot appear in a file name, so it becomes '_'.
            cName = cName.Replace("/", "_");
            var culture = new System.Globalization.CultureInfo("en-GB");

            foreach (Objekt.oDM o1 in pDurchmesser)
            {
                // Requiring the comet flag to match stops an asteroid name containing a comet key
                // from picking up a comet's diameter.
                if (("+" + cOrigName).IndexOf(o1.cObj) >= 0 && bKomet == o1.bIsKom)
                {
                Durchkm = o1.dDurchm;
                Masse = o1.dMasse;
                }
            }
            // A name such as "AB (CD)" has '(' at index 3. The part before it, minus the preceding
            // character, becomes "AB", and the part inside the parentheses is "CD", giving "CD
            // AB".
            iSym = cName.IndexOf('(');
            if (iSym > 0)
            {
                cTeilName = cName.Substring(0, iSym - 1);
                cTeilName = cTeilName.Replace("_","");
                cTeilName = cTeilName.Replace(" ","");
                cName = cName.Substring(iSym + 1,cName.IndexOf(')') - iSym - 1)
                    + " " + cTeilName;
            } else {
                // After the slash replacement, "12P/Name" is "12P_Name". "P_" is found at index 2,
                // so the result is "Name 12P".
                iSym = cName.IndexOf("P_");
                if (iSym > 0)
                    cName = cName.Substring (iSym + 2) + " " + cName.Substring(0,iSym + 1);
            }
            if (bKomet)
                cAus = cName + ".kom";
            else
                cAus = cName + ".kpl";
            // Spaces become underscores, so "Name 12P" produces the file "Name_12P.kom".
            cAus = cAus.Replace(" ", "_");

            // An existing file with the same name is overwritten, using the Windows-1252 code
            // page.
            StreamWriter sw = new StreamWriter(cAus, false, Encoding.GetEncoding(1252));
            sw.WriteLine (cOrigName);
            if (Nr > 0) sw.WriteLine("Nr=" + Nr.ToString("0"));
            sw.WriteLine("Epoche=" + cEpoche);
            sw.WriteLine("e=" + e.ToString("F7", culture));
            if (a != 99.99) sw.WriteLine("a=" + a.ToString("F7", culture));
            // Comets get perihelion distance and perihelion Julian date; asteroids get mean
            // anomaly and the epoch Julian date.
            if (bKomet)
            {
                sw.WriteLine("q=" + q.ToString("F7", culture));
                sw.WriteLine("T=" + T.ToString("F4", culture));
            }
            else
            {
                sw.WriteLine("M=" + M.ToString("F5", culture));
                sw.WriteLine("t=" + Epoch.ToString("F1", culture));
            }
            sw.WriteLine("knoten=" + knoten.ToString("F5", culture));
            sw.WriteLine("omega=" + omega.ToString("F5", culture));
            sw.WriteLine("i=" + inkl.ToString("F5", culture));
            sw.WriteLine("mag=" + mag.ToString("F2", culture));  
            // Diameters above 5 are written with one decimal for comets and none for asteroids.
            // Smaller ones get three decimals, for example 0.25 becomes "0.250".
            if (Durchkm > 0)
            {
                if (Durchkm > 5)
                {
                    if (bKomet)
                        sw.WriteLine("d=" + Durchkm.ToString("F1", culture));
                    else
                        sw.WriteLine("d=" + Durchkm.ToString("F0", culture));
                }
                else
                    sw.WriteLine("d=" + Durchkm.ToString("F3", culture));
            }
            // The "E3" format gives, for example, 1.17e21 as "1.170E+021".
            if (Masse > 0)
                sw.WriteLine("Ma=" + Masse.ToString("E3", culture));
            sw.WriteLine("Äqui=2000");

            // Closing the writer flushes the buffered lines to the file.
            sw.Close();
        }
    }
}
