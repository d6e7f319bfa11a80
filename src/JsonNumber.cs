/// <summary>
/// A JSON number node that stores either a long or a double, with m_subType recording which setter
/// ran last. The getters convert from whichever value is active, and GetValue writes that one as
/// text.
/// </summary>
public class JsonNumber : JsonValue
{
    //実価値を格納
    JsonValue.SUBTYPE m_subType;
    /// <summary>
    /// Both fields are kept and setting one does not clear the other; only the one selected by
    /// m_subType is read.
    /// </summary>
    long m_int;
    double m_double;

    //---------–---------–---------–-------------
    //- Class Methods -------------------------
    //---------–---------–---------–-------------

    //コンストラクタ
    public JsonNumber()
    {
        m_valueType = TYPE.NUMBER;
        m_subType = SUBTYPE.INTEGER;
        m_int = 0;
        m_double = 0;
    }
    public JsonNumber(int value)
    {
        m_valueType = TYPE.NUMBER;
        SetInteger(value);
    }
    public JsonNumber(long value)
    {
        m_valueType = TYPE.NUMBER;
        SetInteger(value);
    }
    public JsonNumber(double value)
    {
        m_valueType = TYPE.NUMBER;
        SetDouble(value);
    }

    //-----------------------------------------
    //- ストリーム変換 -----------------------
    //-----------------------------------------

    public override void Serialize(System.IO.Stream stream, int tab)
    {
        if (stream == null) { return; }
        Json.Write(stream, GetValue());
    }
    public override void Serialize(ref string result)
    {
        result += GetValue();
    }

    public override bool Deserialize(JsonBuffer src)
    {
        return false;
    }
    public override bool Deserialize(System.IO.Stream stream)
    {
        if (stream == null) { return false; }
        return Deserialize(Json.ToBuffer(stream));
    }

    /// <summary>
    /// Clone copies the subtype and both stored values through an object initializer, which can set
    /// these private fields because it runs inside the class.
    /// </summary>
    public override JsonValue Clone(){ return new JsonNumber(){m_subType = m_subType, m_int = m_int, m_double = m_double}; }

    public override string GetValue()
    {
        // Doubles use the invariant culture, so 1.5 is written as 1.5 with a dot on any locale.
        switch (m_subType)
        {
            case SUBTYPE.INTEGER: return System.Convert.ToString(m_int);
            // NaN and infinity come out as text JSON does not allow.
            case SUBTYPE.DOUBLE: return System.Convert.ToString(m_double, System.Globalization.CultureInfo.InvariantCulture);
            default: return System.String.Empty;
        }
    }

    public void SetInteger(int value)
    {
        m_int = value;
        m_subType = SUBTYPE.INTEGER;
    }
    public void SetInteger(long value)
    {
        m_int = value;
        m_subType = SUBTYPE.INTEGER;
    }
    public int GetInt()
    {
        switch (m_subType)
        {
            // In the default unchecked context the long is cut to its low 32 bits, so 4294967297
            // gives 1.
            case SUBTYPE.INTEGER: return (int)m_int;
            // A double is truncated toward zero: 2.9 gives 2 and -2.9 gives -2.
            case SUBTYPE.DOUBLE: return (int)m_double;
            default: return 0;
        }
    }
    public long GetLong()
    {
        switch (m_subType)
        {
            case SUBTYPE.INTEGER: return m_int;
            case SUBTYPE.DOUBLE: return (long)m_double;
            default: return 0;
        }
    }
    public void SetDouble(double value)
    {
        m_double = value;
        m_subType = SUBTYPE.DOUBLE;
    }
    public double GetDouble()
    {
        switch (m_subType)
        {
            // A long converts to double exactly only up to 2^53 in magnitude.
            case SUBTYPE.INTEGER: return m_int;
            case SUBTYPE.DOUBLE: return m_double;
            default: return 0;
        }
    }
}
