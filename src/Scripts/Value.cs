/// <summary>
/// DataManager里的整数数据
/// </summary>
public struct Value
{
    /// <summary>
    /// Public and writable, so code can change a Value through the field, while the operators
    /// return new instances.
    /// </summary>
    public long m_iInnerValue;

    public Value(long value)
    {
        m_iInnerValue = value;
    }

    /// <summary>
    /// Any long or int turns into a Value without a cast, e.g. Value v = 5.
    /// </summary>
    public static implicit operator Value(long value)
    {
        return new Value(value);
    }

    /// <summary>
    /// Keeps the low 32 bits, with no error in the default unchecked context: 3000000000 becomes
    /// -1294967296.
    /// </summary>
    public static explicit operator int(Value value)
    {
        return (int)value.m_iInnerValue;
    }

    public static Value operator +(Value a, Value b)
    {
        return new Value(a.m_iInnerValue + b.m_iInnerValue);
    }

    public static Value operator -(Value a, Value b)
    {
        return new Value(a.m_iInnerValue - b.m_iInnerValue);
    }

    public static bool operator ==(Value a, Value b)
    {
        return a.m_iInnerValue == b.m_iInnerValue;
    }

    public static bool operator !=(Value a, Value b)
    {
        return a.m_iInnerValue != b.m_iInnerValue;
    }

    /// <summary>
    /// C# requires &lt; and &gt; as a pair; &lt;= and &gt;= are not defined, so they won't compile
    /// on Value.
    /// </summary>
    public static bool operator <(Value a, Value b)
    {
        return a.m_iInnerValue < b.m_iInnerValue;
    }

    public static bool operator >(Value a, Value b)
    {
        return a.m_iInnerValue > b.m_iInnerValue;
    }

    /// <summary>
    /// Equality and hash both follow the inner long, matching ==, so two Values with the same
    /// number are the same dictionary key.
    /// </summary>
    public override bool Equals(object obj)
    {
        return obj is Value && ((Value)obj).m_iInnerValue == m_iInnerValue;
    }

    public override int GetHashCode()
    {
        return m_iInnerValue.GetHashCode();
    }
}
