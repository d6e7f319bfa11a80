/// <summary>
/// A JSON string node holding raw, unescaped text in m_value; escaping and quoting happen only on
/// output.
/// </summary>
public class JsonString : JsonValue
{
    //実価値を格納
    public string m_value;

    //---------–---------–---------–-------------
    //- Class Methods -------------------------
    //---------–---------–---------–-------------

    public JsonString()
    {
        m_valueType = TYPE.STRING;
        m_value = string.Empty;
    }
    public JsonString(string value)
    {
        m_valueType = TYPE.STRING;
        m_value = value;
    }

    //-----------------------------------------
    //- ストリーム変換 -----------------------
    //-----------------------------------------

    public override void Serialize(System.IO.Stream stream, int tab)
    {
        if (stream == null) { return; }

        Json.Write(stream, "\"");
        // Escaping happens here, so a newline in m_value goes out as a backslash followed by n.
        // m_value must not be null when serialized, as Json.Escape reads its Length.
        Json.Write(stream, Json.Escape(m_value));
        Json.Write(stream, "\"");
    }
    public override void Serialize(ref string result)
    {
        result += "\"";
        result += Json.Escape(m_value);
        result += "\"";
    }

    public override bool Deserialize(JsonBuffer src)
    {
        // Always returns false without reading src.
        return false;
    }
    public override bool Deserialize(System.IO.Stream stream)
    {
        if (stream == null) { return false; }
        return Deserialize(Json.ToBuffer(stream));
    }

    /// <summary>
    /// The clone shares the same string instance. Strings are immutable, so changing either node's
    /// m_value replaces only that node's own reference.
    /// </summary>
    public override JsonValue Clone(){ return new JsonString(){m_value=m_value}; }
    
    public override string GetValue(){ return m_value; }
}
