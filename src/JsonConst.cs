/// <summary>
/// A JSON literal node holding one SUBTYPE value, written as true, false or null; the default
/// constructor gives null.
/// </summary>
public class JsonConst : JsonValue
{
    //実価値を格納
    public JsonValue.SUBTYPE m_value;

    //------------------------
    //- Class Methods --------
    //------------------------

    public JsonConst()
    {
        m_valueType = TYPE.CONST;
        m_value = SUBTYPE.NULL;
    }
    public JsonConst(SUBTYPE value)
    {
        m_valueType = TYPE.CONST;
        m_value = value;
    }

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
        // Always returns false without reading src, so a constant cannot be deserialized on its
        // own.
        return false;
    }
    public override bool Deserialize(System.IO.Stream stream)
    {
        if (stream == null) { return false; }
        return Deserialize(Json.ToBuffer(stream));
    }

    public override JsonValue Clone(){ return new JsonConst(m_value); }

    public override string GetValue()
    {
        switch(m_value)
        {
            case SUBTYPE.FALSE: return "false";
            case SUBTYPE.TRUE: return "true";
            case SUBTYPE.NULL: return "null";
        }
        // Any other SUBTYPE, such as ERROR, has no text, so serializing it writes nothing.
        return System.String.Empty;
    }

    /// <summary>
    /// Each test matches one SUBTYPE exactly, so a NULL constant is neither true nor false.
    /// </summary>
    public override bool IsNull() { return (m_value == SUBTYPE.NULL); }
    public override bool IsTrue() { return (m_value == SUBTYPE.TRUE); }
    public override bool IsFalse() { return (m_value == SUBTYPE.FALSE); }

    public void SetTrue() { m_value = SUBTYPE.TRUE; }
    public void SetFalse() { m_value = SUBTYPE.FALSE; }
    public void SetNull() { m_value = SUBTYPE.NULL; }
}
