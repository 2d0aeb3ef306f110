/*
 * Parses and writes the compact ACL string as a list of EloACE entries. The string may start with
 * a two-character prefix whose second character is '-', which switches on the 12 format. Each
 * entry is six characters: a type character ("7" for a user, any other for a key), one rights
 * digit, and a four-digit ID. The digits are base 32 with the least significant digit first,
 * looked up in ALPHA_CHARS or, in 12 format, ALPHA_CHARS12. ToString writes entries in list order,
 * with a "1-" prefix in 12 format.
 */
using System;
using System.Collections.Generic;

using Belveza.DMS.ObjectLibrary.Security;

namespace Belveza.DMS.EloNativeClient.ELO.Security
{
    public class EloACL : List<EloACE>
    {
        private const string ALPHA_CHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        private const string ALPHA_CHARS12 = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789abcdefghijklmnopqrstxyz...@+";

        private bool m_is12Format = false;

        public EloACL()
        {
        }

        public EloACL(string acl)
        {
            // A null or empty string gives an empty list.
            if (!string.IsNullOrEmpty(acl))
            {
                if (acl.Length >= 2)
                {
                    // Only the second character is checked; the first character of the prefix is
                    // dropped.
                    if (acl.Substring(1, 1) == "-")
                    {
                        m_is12Format = true;

                        acl = acl.Substring(2);
                    }
                }

                // If the remaining length is not a multiple of six, no entries are read.
                if (acl.Length % 6 == 0)
                {
                    for (int i = 0; i < acl.Length; i += 6)
                    {
                        string e = acl.Substring(i, 6);
                        EloACERights rights = (EloACERights)convertAlphaNumber(e.Substring(1, 1), m_is12Format);


                        EloACE ace = new EloACE();

                        int nr = convertAlphaNumber(e.Substring(2, 4), m_is12Format);

                        // Only one ID is set per entry, so the other one stays -1.
                        if (e.Substring(0, 1) == "7") ace.UserID = nr; else ace.KeyID = nr;
                        ace.Rights = rights;

                        this.Add(ace);
                    }
                }
            }
        }

        /// <summary>
        /// Trägt einen EloACE in den EloACL ein
        /// </summary>
        public EloACE AddEntry(EloACE entry)
        {
            this.Add(entry);

            return entry;
        }

        /// <summary>
        /// Verschlüsselt eine Zahl mit HILFE der ALPHA_TABLE unter Verwendung des Hornerschemas
        /// </summary>
        /// <param name="number">Zahl, die verschlüsselt werden soll</param>
        /// <param name="size">Länge des Chiffrats (zeichenanzahl)</param>
        private string calcAlphaNumber(int number, int size)
        {
            // Position i holds the digit for 32^i, so the least significant digit is written
            // first. For example, 33 with size 4 gives "BBAA", because B is index 1, giving 1 +
            // 1·32.
            char[] chipher = new char[size];

            double rest = number;

            string alphaTable = ALPHA_CHARS;
            double bases = 32;

            if (m_is12Format)
            {
                alphaTable = ALPHA_CHARS12;
            }

            for (int i = size - 1; i >= 0; i--)
            {
                double alpha = Math.Pow(bases, i);

                double div = Math.Floor(rest / alpha);

                chipher[i] = alphaTable[(int)div];

                rest -= alpha * div;
            }

            return new string(chipher);
        }

        /// <summary>
        /// Entschlüsselt das Chiffrat im alphaNumber
        /// </summary>
        public static int convertAlphaNumber(string alphaNumber, bool is12Format = false)
        {
            int retVal = 0;

            string alphaTable = ALPHA_CHARS;

            if (is12Format)
            {
                alphaTable = ALPHA_CHARS12;
            }

            // Reverses calcAlphaNumber: "BBAA" gives 1·1 + 1·32 + 0 + 0 = 33.
            for (int i = 0; i < alphaNumber.Length; i++)
            {
                double pow = Math.Pow(32, i);
                double x = alphaTable.IndexOf(alphaNumber[i]);
                double add = pow * x;

                retVal += (int)add;
            }

            return retVal;
        }

        public EloACE AddEntry(int userid, EloACERights rights)
        {
            EloACE retVal = new EloACE();

            retVal.Rights = rights;
            retVal.UserID = userid;

            // A rights value of 32 or more switches the whole list to 12 format, so its single
            // character comes from the longer table; the flag is never turned off here.
            if ((int)rights >= 32)
            {
                this.m_is12Format = true;
            }

            return AddEntry(retVal);
        }

        public bool Is12Format
        {
            get { return m_is12Format; }
            set
            {
                m_is12Format = value;
            }
        }


        /// <summary>
        /// Sorts in place with EloACEComparer, so key entries come before user entries.
        /// </summary>
        public void SortByUserId()
        {
            this.Sort(new EloACEComparer());
        }

        public override string ToString()
        {
            string retVal = "";

            if (m_is12Format) retVal = "1-";

            foreach (EloACE ace in this)
            {
                string tmp = "";

                int x = 0;

                // UserID takes priority, so an entry with both IDs set is written as a user entry.
                if (ace.UserID != -1)
                {
                    tmp += "7";
                    x = ace.UserID;
                }
                else
                {
                    if (ace.KeyID != -1)
                    {
                        tmp += "6";
                        x = ace.KeyID;
                    }
                }

                tmp += calcAlphaNumber((int)ace.Rights, 1);
                tmp += calcAlphaNumber(x, 4);

                retVal += tmp;
            }

            return retVal;
        }
    }
}
