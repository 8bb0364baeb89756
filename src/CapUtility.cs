using UnityEngine;
using System;
using System.Globalization;

/// <summary>
/// Number naming, investor counts, data-line cleaning and child lookups shared by the game's
/// panels and loaders.
/// </summary>
public static class CapUtility
{
    /// <summary>
    /// Short-scale names, one for each power of 1000 from a million up, with their sizes; larger
    /// numbers stay in the last name.
    /// </summary>
    static readonly double[] unitSizes =
    {
        1e6, 1e9, 1e12, 1e15, 1e18, 1e21, 1e24, 1e27, 1e30, 1e33, 1e36, 1e39, 1e42, 1e45, 1e48, 1e51,
        1e54, 1e57, 1e60, 1e63
    };

    static readonly string[] unitNames =
    {
        "million", "billion", "trillion", "quadrillion", "quintillion", "sextillion", "septillion",
        "octillion", "nonillion", "decillion", "undecillion", "duodecillion", "tredecillion",
        "quattuordecillion", "quindecillion", "sexdecillion", "septendecillion", "octodecillion",
        "novemdecillion", "vigintillion"
    };

    static readonly string[] shortUnitNames =
    {
        "M", "B", "T", "Qa", "Qi", "Sx", "Sp", "Oc", "No", "Dc", "UDc", "DDc", "TDc", "QaDc",
        "QiDc", "SxDc", "SpDc", "OcDc", "NoDc", "Vg"
    };

    /// <summary>
    /// The first child with that name at any depth (nearest level first); null when there is none.
    /// </summary>
    public static T FindComponentInTransform<T>(Transform parent, string childName) where T : Component
    {
        Transform child = AltaNix.Utilities.FindRecursive(parent, childName);
        if (child == null)
        {
            return null;
        }
        return child.GetComponent<T>();
    }

    /// <summary>
    /// The number and its unit name in one string, e.g. "1.235 million" (or "1.235 M" with short
    /// names); below a million, the digits alone.
    /// </summary>
    public static string NumberToNamedString(double number, bool useShortNames = false)
    {
        string numberString;
        string unitName;
        NumberToNamedStrings(number, out numberString, out unitName, useShortNames);
        if (unitName == string.Empty)
        {
            return numberString;
        }
        return numberString + " " + unitName;
    }

    /// <summary>
    /// Below a million the number stays in digits with thousands separators, with two decimals
    /// only when it has a fraction: "950", "1,234.50", "0.67". From a million up it is divided
    /// by its power of 1000 and given three decimals and the unit name: 1234567 gives "1.235" and
    /// "million" ("M" with short names). Below a million the unit name is empty.
    /// </summary>
    public static void NumberToNamedStrings(double number, out string numberString, out string unitName, bool useShortNames = false)
    {
        int unitIndex = -1;
        while (unitIndex < unitSizes.Length - 1 && number >= unitSizes[unitIndex + 1])
        {
            unitIndex++;
        }

        if (unitIndex < 0)
        {
            numberString = number.ToString(number == Math.Floor(number) ? "#,##0" : "#,##0.00", CultureInfo.InvariantCulture);
            unitName = string.Empty;
            return;
        }

        numberString = (number / unitSizes[unitIndex]).ToString("#,##0.000", CultureInfo.InvariantCulture);
        unitName = useShortNames ? shortUnitNames[unitIndex] : unitNames[unitIndex];
    }

    /// <summary>
    /// Whole investors for an amount of earnings, growing with its square root: none below a
    /// million, 1 at a million, 10 at a hundred million, 1000 at a trillion. Each further
    /// investor costs more than the last, which is why a run's gain is counted as the
    /// difference between two totals.
    /// </summary>
    public static double InvestorsForAmount(double earnings)
    {
        return Math.Floor(Math.Sqrt(Math.Max(0, earnings) / 1000000));
    }

    /// <summary>
    /// Drops the carriage return a Windows line ending leaves (the loaders split on '\n' only) and
    /// the spaces around each comma-separated field. A line with nothing in it but commas, as a
    /// spreadsheet writes an empty row, comes back empty so the loaders skip it.
    /// </summary>
    public static string CleanDataLine(string line)
    {
        string[] fields = line.Split(',');
        bool hasContent = false;
        for (int i = 0; i < fields.Length; i++)
        {
            fields[i] = fields[i].Trim();
            if (fields[i] != string.Empty)
            {
                hasContent = true;
            }
        }

        if (!hasContent)
        {
            return string.Empty;
        }
        return string.Join(",", fields);
    }
}
