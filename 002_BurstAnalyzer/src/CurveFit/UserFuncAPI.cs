/*
 * Static tables for the maths keywords offered in the formula editor. KeyWords maps each short
 * keyword to the System.Math member with the same meaning. KeyWordsComment maps the same keys to a
 * one-line description, so a keyword added to or removed from one dictionary needs the same change
 * in the other. Both are public, mutable fields shared across the program.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;

using Microsoft.CSharp;

namespace Burst_Analyzer.CurveFit
{
    public static class UserFuncApi
    {
        public static string IdentifyKeyWords(string sfunc)
        { 
        
            foreach(string keyWord in KeyWords.Keys)
            {
                sfunc = Regex.Replace(sfunc, @"(?<![\w.])" + keyWord + @"(?!\w)", KeyWords[keyWord]);
            }
            return sfunc;
        }

        /// <summary>
        /// Keys use the default case-sensitive string comparer: E and PI are upper case and every
        /// function name is lower case. Several keys occur inside others: cos inside cosh and acos,
        /// log inside log10 and logn, atan inside atan2. Both log and logn map to Math.Log, which
        /// takes one argument for the natural log or two with the base second, so the argument
        /// count picks the overload. atan2, power, max and min take two arguments.
        /// </summary>
        public static Dictionary<string, string> KeyWords = new Dictionary<string, string>()
        {
            {"cos","Math.Cos"},
            {"cosh","Math.Cosh"},
            {"acos","Math.Acos"},
            {"sin","Math.Sin"},
            {"sinh","Math.Sinh"},
            {"asin","Math.Asin"},
            {"tan","Math.Tan"},
            {"tanh","Math.Tanh"},
            {"atan","Math.Atan"},
            {"atan2","Math.Atan2"},
            {"exp","Math.Exp"},
            {"power","Math.Pow"},
            {"log","Math.Log"},
            {"logn","Math.Log"},
            {"log10","Math.Log10"},
            {"sqrt","Math.Sqrt"},
            {"abs","Math.Abs"},
            {"max","Math.Max"},
            {"min","Math.Min"},
            {"ceil","Math.Ceiling"},
            {"floor","Math.Floor"},
            {"round","Math.Round"},
            {"sign","Math.Sign"},
            {"trunc","Math.Truncate"},
            {"E","Math.E"},
            {"PI","Math.PI"}
        };

        /// <summary>
        /// Keyed exactly like KeyWords; looking up a key that is in only one of the two
        /// dictionaries through the indexer throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<string, string> KeyWordsComment = new Dictionary<string, string>()
        {
            {"cos","Returns the cosine of the specified angle."},
            {"cosh","Returns the hyperbolic cosine of the specified angle."},
            {"acos","Returns the angle whose cosine is the specified number."},
            {"sin","Returns the sine of the specified angle."},
            {"sinh","Returns the hyperbolic sine of the specified angle."},
            {"asin","Returns the angle whose sine is the specified number."},
            {"tan","Returns the tangent of the specified angle."},
            {"tanh","Returns the hyperbolic tangent of the specified angle."},
            {"atan","Returns the angle whose tangent is the specified number."},
            {"atan2","Returns the angle whose tangent is the quotient of two specified numbers."},
            {"exp","Returns e raised to the specified power."},
            {"power","Returns a specified number raised to the specified power."},
            {"log","Returns the natural (base e) logarithm of a specified number."},
            {"logn","Returns the logarithm of a specified number in a specified base."},
            {"log10","Returns the base 10 logarithm of a specified number."},
            {"sqrt","Returns the square root of a specified number."},
            {"abs","Returns the absolute value of the specified number."},
            {"max","Returns the larger of two specified numbers."},
            {"min","Returns the smaller of two specified numbers."},
            {"ceil","Returns the smallest integral value that is greater than or equal to the specified number."},
            {"floor","Returns the largest integer less than or equal to the specified number."},
            {"round","Rounds a specified number to the nearest integral value."},
            {"sign","Returns a value indicating the sign of a specified number."},
            {"trunc","Calculates the integral part of a specified number."},
            {"E","Represents the natural logarithmic base, specified by the constant e."},
            {"PI","Represents the ratio of the circumference of a circle to its diameter, specified by the constant pi."}
        };
    }
}
