/*
 * Wraps a single double so that numbers far beyond the long range can be compared, combined with
 * the usual operators and shown in short form. Every operator reads or writes m_innerValue
 * directly. Implicit conversions from int, long, float and double let plain numbers mix with
 * BigValue values. EnhancePow builds large powers in chunks, and ToIntString turns the value into
 * a display string with K/M/B/T or two-letter suffixes.
 */
using System;
using UnityEngine;

#pragma warning disable 0660
#pragma warning disable 0661
/// <summary>
/// 自定义大数类型
/// </summary>
public struct BigValue : IEquatable<BigValue>
{
    /// <summary>
    /// This is the only state: all comparison and arithmetic work on this double, so range and
    /// precision are those of double.
    /// </summary>
    public double m_innerValue;

    public static BigValue s_DefaultVal = new BigValue(0L);

    public BigValue(long v)
    {
        m_innerValue = v;
    }

    public BigValue(string v)
    {
        // double.Parse uses the current culture and throws on text it cannot parse.
        m_innerValue = double.Parse(v);
    }

    public BigValue(float v)
    {
        m_innerValue = v;
    }

    public BigValue(double v)
    {
        m_innerValue = v;
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }
        if (!(obj is BigValue))
        {
            return false;
        }
        return Equals((BigValue) obj);
    }

    public bool Equals(BigValue obj)
    {
        // Plain double equality, so two NaN values never compare equal.
        return m_innerValue == obj.m_innerValue;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public static bool operator ==(BigValue a, BigValue b)
    {
        return a.m_innerValue == b.m_innerValue;
    }

    public static bool operator !=(BigValue a, BigValue b)
    {
        return a.m_innerValue != b.m_innerValue;
    }

    public static bool operator >(BigValue a, BigValue b)
    {
        return a.m_innerValue > b.m_innerValue;
    }

    public static bool operator <(BigValue a, BigValue b)
    {
        return a.m_innerValue < b.m_innerValue;
    }

    public static bool operator <=(BigValue a, BigValue b)
    {
        return a.m_innerValue <= b.m_innerValue;
    }

    public static bool operator >=(BigValue a, BigValue b)
    {
        return a.m_innerValue >= b.m_innerValue;
    }

    public static BigValue operator -(BigValue a)
    {
        // The int literal goes through the implicit int conversion, and the field is then
        // overwritten with the result.
        BigValue bigValue = 0;
        bigValue.m_innerValue = -a.m_innerValue;
        return bigValue;
    }

    public static BigValue operator +(BigValue a, BigValue b)
    {
        BigValue bigValue = 0;
        bigValue.m_innerValue = a.m_innerValue + b.m_innerValue;
        return bigValue;
    }

    public static BigValue operator -(BigValue a, BigValue b)
    {
        BigValue bigValue = 0;
        bigValue.m_innerValue = a.m_innerValue - b.m_innerValue;
        return bigValue;
    }

    public static BigValue operator *(BigValue a, BigValue b)
    {
        BigValue bigValue = 0;
        bigValue.m_innerValue = a.m_innerValue * b.m_innerValue;
        return bigValue;
    }

    public static BigValue operator /(BigValue a, BigValue b)
    {
        BigValue bigValue = 0;
        bigValue.m_innerValue = a.m_innerValue / b.m_innerValue;
        return bigValue;
    }

    public static implicit operator BigValue(float a)
    {
        return new BigValue(a);
    }

    public static implicit operator BigValue(double a)
    {
        return new BigValue(a);
    }

    public static implicit operator BigValue(int a)
    {
        return new BigValue((long) a);
    }

    public static implicit operator BigValue(long a)
    {
        return new BigValue(a);
    }

    private static readonly int m_iMaxPLimit = 500;

    /// <summary>
    /// Raises n to p by multiplying Math.Pow results for exponent slices of at most m_iMaxPLimit.
    /// For p = 1200: Pow(n,500) leaves p = 700, Pow(n,500) leaves 200, then Pow(n,200) leaves -300
    /// and the loop ends. The product is still a double, and zero or negative p returns 1.
    /// </summary>
    public static BigValue EnhancePow(float n, int p)
    {
        BigValue bigValue = 1;
        while (p > 0)
        {
            if (p < m_iMaxPLimit)
            {
                bigValue *= Math.Pow(n, p);
            }
            else
            {
                bigValue *= Math.Pow(n, m_iMaxPLimit);
            }
            p -= m_iMaxPLimit;
        }
        return bigValue;
    }

    private static string[] s_allTail = new string[]
        {
            "a", "b", "c", "d", "e", "f", "g", "h", "i", "j", "k", "l", "m", "n", "o", "p", "q", "r", "s", "t", "u",
            "v", "w", "x", "y", "z"
        };

    public static readonly BigValue s_one = new BigValue(1L);

    public static readonly BigValue s_zero = new BigValue(0L);

    public static readonly BigValue s_limit = new BigValue(1000L);

    /// <summary>
    /// Below 1, values show one truncated decimal (0.57 gives 0.5), or the int cast when
    /// canRoundToInt is set. Values at or below 0.0001, including zero and negatives, give "0".
    /// Values from 1 up to 1000 show the truncated integer.
    /// </summary>
    public string ToIntString(bool canRoundToInt = false)
    {
        // The double is converted through the implicit double operator before this comparison.
        if (m_innerValue < s_one)
        {
            if (m_innerValue > 0.0001)
            {
                if (canRoundToInt)
                {
                    return ((int) m_innerValue).ToString();
                }
                return (((int) (m_innerValue*10)/10.0f)).ToString();
            }
            else
            {
                return "0";
            }
        }
        if (m_innerValue < s_limit)
        {
            return ((int) m_innerValue).ToString();
        }
        int i = 0;
        // Caps infinity at double.MaxValue so the division loop ends; at that cap i reaches 102
        // and the suffix is "dt".
        double num = Math.Min(m_innerValue, double.MaxValue);
        // Divides by 1000 until the value is below 1000, counting steps: 1234567 leaves num =
        // 1.234567 and i = 2.
        while (num >= 1000)
        {
            num /= 1000;
            i++;
        }
        string str;
        if (i == 1)
        {
            str = "K";
        }
        else if (i == 2)
        {
            str = "M";
        }
        else if (i == 3)
        {
            str = "B";
        }
        else if (i == 4)
        {
            str = "T";
        }
        else
        {
            // From i = 5 on, suffixes are two letters counted in base 26: i = 5 gives "aa", i = 6
            // gives "ab", and i = 31 gives "ba".
            int a = (i - 4 - 1) / 26;
            int b = (i - 4 - 1)%26;
            str = s_allTail[a] + s_allTail[b];
        }
        // Truncates to one decimal before formatting, never rounding up, so 1.234567 with i = 2
        // becomes "1.2M".
        float f = ((int) (num*10))/10f;
        string result = string.Format("{0:F1}", float.Parse(f.ToString())) + str;
        return result;
    }
}
