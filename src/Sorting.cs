/*
 * Compares two strings in natural order, case-insensitively, reading each run of digits as one
 * number, so "file2" sorts before "file10".
 */
using System;

namespace WPFExplorer
{
    class Sorting
    {
        /// <summary>
        /// Nulls sort first and two nulls are equal; any exception yields 0. Pairs that are not
        /// both digits compare by lowercased character code. Where both sides hold a digit, each
        /// side's whole digit run is read as a number and the larger number wins.
        /// </summary>
        public static int compareText(String x, String y)
        {
            try
            {
                if (x == null)
                {
                    if (y == null) return 0;
                    else return -1;
                }
                if (y == null) return 1;


                int c = 0;
                // px and py advance separately because digit runs may differ in length. Equal runs
                // fall through: "a01" and "a1" both read 1 and reach the end together, so the
                // length test puts the shorter "a1" first.
                for (int px = 0, py = 0; px < x.Length && py < y.Length; px++, py++)
                {
                    Char cx = char.ToLower(x[px]);
                    Char cy = char.ToLower(y[py]);

                    if (!Char.IsDigit(cx) || !Char.IsDigit(cy))
                    {
                        // compare characters
                        c = cx.CompareTo(cy);
                        if (c != 0) return c;
                    }
                    else
                    {
                        // which one is the biggest
                        long nx = cx - 48;
                        // Subtracting 48, the code of '0', gives a digit's value. The loops below
                        // extend the run, so "123" builds 1, then 12, then 123.
                        long ny = cy - 48;
                        while (px + 1 < x.Length)
                        {
                            Char cx2 = x[px + 1];
                            if (Char.IsDigit(cx2))
                            {
                                px++;
                                nx = (nx * 10) + (cx2 - 48);
                            }
                            else
                            {
                                break;
                            }
                        }
                        while (py + 1 < y.Length)
                        {
                            Char cy2 = y[py + 1];
                            if (Char.IsDigit(cy2))
                            {
                                py++;
                                ny = (ny * 10) + (cy2 - 48);
                            }
                            else
                            {
                                break;
                            }
                        }
                        if (nx < ny) return -1;
                        else if (nx > ny) return 1;
                    }
                }
                // if it doesnt match, the smaller string is the smaller one :
                if (x.Length == y.Length) return 0;
                else if (x.Length < y.Length) return -1;
                else return 1;
            }
            catch (Exception) { return 0; }
        }
    }
}
