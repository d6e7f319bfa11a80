/*
 * A JSON object node kept as two parallel lists, m_names and m_values, where one index holds a
 * name and its value, in insertion order. Serialization writes the pairs in that order with
 * escaped names, and parsing goes through JsonValue.ParseObj. Name lookups scan linearly and use
 * the first match; Add does not check names, so duplicates can coexist. Getters return defaults
 * for a missing or mistyped entry. Setters by name add a missing entry, and setters by index
 * replace a mistyped value in its slot.
 */
using System.Collections.Generic;

public class JsonObj : JsonValue
{
    //ペアで名前と値を保有
    List<string> m_names;
    /// <summary>
    /// Every method that adds, removes or moves entries changes both lists together, so the two
    /// counts stay equal and Count() can read m_names alone.
    /// </summary>
    List<JsonValue> m_values;

    //------------------------------
    //- Class Methods ----------
    //------------------------------

    public JsonObj()
    {
        m_valueType = TYPE.OBJ;
        m_names = new List<string>();
        m_values = new List<JsonValue>();
    }
    public JsonObj(string name, JsonValue value)
    {
        m_valueType = TYPE.OBJ;
        m_names = new List<string>();
        m_values = new List<JsonValue>();

        Add(name, value);
    }

    //------------------------------------------------
    //- 出力 -------------------------
    //------------------------------------------------

    //JSON形式で結果を返し続ける。
    public override void Serialize(ref string result)
    {
        // Names go through Json.Escape inside quotes, so a name a"b is written as "a\"b". Values
        // append themselves, and an empty object gives {}.
        result += "{";
        int count = Count();
        for (int i = 0; i < count; ++i)
        {
            result += "\"";
            result += Json.Escape(m_names[i]);
            result += "\"";
            result += ":";

            m_values[i].Serialize(ref result);

            if (i + 1 < count) { result += ","; }
        }

        result += "}";
    }
    //JSON形式でストリームに出力する。第二引数tabは今のところ使われてないです
    public override void Serialize(System.IO.Stream stream, int tab = 1)
    {
        if (stream == null) { return; }

        int count = Count();
        // An empty object is written as {} right away; the loop would produce the same text.
        if (count == 0) { Json.Write(stream, "{}"); return; }

        Json.Write(stream, "{");

        for (int i = 0; i < count; ++i)
        {
            Json.Write(stream, "\"");
            Json.Write(stream, Json.Escape(m_names[i]));
            Json.Write(stream, "\":");

            m_values[i].Serialize(stream, tab + 1);

            if (i + 1 < count)
            {
                Json.Write(stream, ",");
            }
        }

        Json.Write(stream, "}");
    }

    //------------------------------------------------
    //- パース -------------------------
    //------------------------------------------------

    public override bool Deserialize(JsonBuffer src)
    {
        // As in JsonArray, old pairs are dropped before the '{' check at the current character, so
        // they are gone even when false is returned.
        Clear();
        if (src.ReadChar(0) != '{') { return false; }//先頭チェック

        src.Add(1);
        return (JsonValue.ParseObj(src, this) != -1);
    }
    public override bool Deserialize(System.IO.Stream stream)
    {
        if (stream == null) { return false; }
        return Deserialize(Json.ToBuffer(stream));
    }

    //------------------------------------------------
    //- 複製 -------------------------
    //------------------------------------------------

    //ディープコピー
    public override JsonValue Clone()
    {
        // Names are shared strings, which are immutable. Values are cloned deeply, so the copy
        // shares no nodes with this object.
        JsonObj copy = new JsonObj();
        for (int i = 0; i < Count(); ++i)
        {
            copy.Add(m_names[i], m_values[i].Clone());
        }

        return copy;
    }

    public override string GetValue(){ return System.String.Empty; }
	
    //指定要素を全て消去
    public void Clear()
    {
        m_names.Clear();
        m_values.Clear();
    }
    //要素数を取得する
    public int Count(){ return m_names.Count; }

    //要素を移動する
    public void MoveTo(JsonObj trg)
    {
        if (trg == null) { return; }

        // Pairs move by reference and keep their order. trg loses its own pairs first and this
        // object is left empty, so x.MoveTo(x) ends empty.
        trg.Clear();
        for (int i = 0; i < Count(); ++i)
        {
            trg.m_names.Add(m_names[i]);
            trg.m_values.Add(m_values[i]);
        }

        m_names.Clear();
        m_values.Clear();
    }

    //------------------------------------------------
    //- 追加 -------------------------
    //------------------------------------------------

    //Add(文字列型) = Add("文字列名", new JsonString("値")); 
    //Add(数値型)   = Add("数値名"  , new JsonNumber(値));
    //Add(定数型)   = Add("定数名"  , new JsonConst(列挙子));
    //JSONオブジェクトは複数作って、ネスティングさせることが可能
    public JsonValue Add(string name, JsonValue value)
    {
        // A null value is rejected before either list changes, keeping the lists in step. The name
        // is not checked: calling Add("a", x) twice stores two "a" entries, both are serialized,
        // and name lookups reach only the first. A null name cannot be serialized, since
        // Json.Escape reads its Length.
        if (value == null) { return null; }

        m_names.Add(name); m_values.Add(value);
        return value;
    }

    /// <summary>
    /// Each typed helper creates a node, adds it under the name and returns it typed for further
    /// filling.
    /// </summary>
    public JsonString AddString(string name, string value) { return (JsonString)Add(name, new JsonString(value)); }
    public JsonNumber AddLong(string name, long value) { return (JsonNumber)Add(name, new JsonNumber(value)); }
    public JsonNumber AddDouble(string name, double value) { return (JsonNumber)Add(name, new JsonNumber(value)); }
    public JsonConst AddBool(string name, bool value) { return (JsonConst)Add(name, new JsonConst(value ? JsonValue.SUBTYPE.TRUE : JsonValue.SUBTYPE.FALSE)); }
    public JsonConst AddTrue(string name) { return (JsonConst)Add(name, new JsonConst(JsonValue.SUBTYPE.TRUE)); }
    public JsonConst AddFalse(string name) { return (JsonConst)Add(name, new JsonConst(JsonValue.SUBTYPE.FALSE)); }
    public JsonConst AddNull(string name) { return (JsonConst)Add(name, new JsonConst(JsonValue.SUBTYPE.NULL)); }
    public JsonObj AddObj(string name) { return (JsonObj)Add(name, new JsonObj()); }
    public JsonArray AddArray(string name) { return (JsonArray)Add(name, new JsonArray()); }

    //------------------------------------------------
    //- 要素削除 -------------------------
    //------------------------------------------------

    //指定要素を削除
    public void Remove(string name) { int index = IndexOf(name); if (index != -1) { Remove(index); } }
    //指定要素を削除
    public void Remove(int index) { m_names.RemoveAt(index); m_values.RemoveAt(index); }

    //インデックス取得
    public int IndexOf(string name) { for (int i = 0; i < m_values.Count; ++i) { if (m_names[i] == name) { return i; } } return -1; }
    /// <summary>
    /// The name setters use this to find the slot of a mistyped value, so its replacement keeps the
    /// same place.
    /// </summary>
    public int IndexOf(JsonValue value) { for (int i = 0; i < m_values.Count; ++i) { if (m_values[i] == value) { return i; } } return -1; }

    //可能なら名前を取得する
    public string GetName(int index) { return m_names[index]; }
    //可能ならオブジェクトを取得する
    public JsonValue Get(string name) { for (int i = 0; i < m_names.Count; ++i) { if (m_names[i] == name) { return (m_values[i]); } } return null; }
    /// <summary>
    /// Unlike Get(name), an index out of range throws instead of returning null.
    /// </summary>
    public JsonValue Get(int index) { return m_values[index]; }
    public JsonObj GetObj(string name, bool create = false)
    {
        JsonValue value = Get(name);
        // With create set, a missing name is added as a new empty object. An existing entry of
        // another type still gives null and is never replaced.
        if (value == null) { if (create) { return AddObj(name); } return null; }
        if (value.Type() != TYPE.OBJ) { return null; }

        return (JsonObj)value;
    }
    public JsonObj GetObj(int index) { if (m_values[index].Type() != TYPE.OBJ) { return null; } return (JsonObj)m_values[index]; }
    public JsonArray GetArray(string name, bool create = false)
    {
        JsonValue value = Get(name);
        // Same rule as GetObj: create only adds a missing name, and a non-array entry gives null.
        if (value == null) { if (create) { return AddArray(name); } return null; }
        if (value.Type() != TYPE.ARRAY) { return null; }

        return (JsonArray)value;
    }
    public JsonArray GetArray(int index) { if (m_values[index].Type() != TYPE.ARRAY) { return null; } return (JsonArray)m_values[index]; }

    //可能なら文字列を取得する
    public JsonString SetString(string name, string val)
    {
        JsonValue value = Get(name);
        // A missing name is appended. A mistyped entry is swapped for a new JsonString in the same
        // slot, so the pair keeps its position and name. With duplicate names, only the first
        // entry changes.
        if (value == null) { return AddString(name, val); }
        if (value.Type() != TYPE.STRING) { int i = IndexOf(value); value = new JsonString(); m_values[i] = value; }

        ((JsonString)value).m_value = val;
        return (JsonString)value;
    }
    public JsonString SetString(int index, string val)
    {
        JsonValue value = Get(index);
        // Get(index) throws for an index out of range before this check runs.
        if (value == null) { return null; }
        if (value.Type() != TYPE.STRING) { value = new JsonString(); m_values[index] = value; }

        ((JsonString)value).m_value = val;
        return (JsonString)value;
    }
    public string GetString(string name)
    {
        JsonValue value = Get(name);
        if (value == null) { return string.Empty; }
        if (value.Type() != TYPE.STRING) { return string.Empty; }

        return ((JsonString)value).m_value;
    }
    public string GetString(int index) { if (m_values[index].Type() != TYPE.STRING) { return string.Empty; } return ((JsonString)m_values[index]).m_value; }

    //可能なら数値（longで）を取得する
    public JsonNumber SetLong(string name, long val)
    {
        JsonValue value = Get(name);
        if (value == null) { return AddLong(name, val); }
        // A stored double number stays the same node and is switched to integer by SetInteger.
        if (value.Type() != TYPE.NUMBER) { int i = IndexOf(value); value = new JsonNumber(); m_values[i] = value; }

        ((JsonNumber)value).SetInteger(val);
        return (JsonNumber)value;
    }
    public JsonNumber SetLong(int index, long val)
    {
        JsonValue value = Get(index);
        if (value == null) { return null; }
        if (value.Type() != TYPE.NUMBER) { value = new JsonNumber(); m_values[index] = value; }

        ((JsonNumber)value).SetInteger(val);
        return (JsonNumber)value;
    }
    public int GetInt(string name)
    {
        JsonValue value = Get(name);
        // Missing and non-number entries both give 0, so a stored 0 looks the same as an absent
        // key; Get(name) tells them apart.
        if (value == null) { return 0; }
        if (value.Type() != TYPE.NUMBER) { return 0; }

        return ((JsonNumber)value).GetInt();
    }
    public int GetInt(int index) { if (m_values[index].Type() != TYPE.NUMBER) { return 0; } return ((JsonNumber)m_values[index]).GetInt(); }
    public long GetLong(string name)
    {
        JsonValue value = Get(name);
        if (value == null) { return 0; }
        if (value.Type() != TYPE.NUMBER) { return 0; }

        return ((JsonNumber)value).GetLong();
    }
    public long GetLong(int index) { if (m_values[index].Type() != TYPE.NUMBER) { return 0; } return ((JsonNumber)m_values[index]).GetLong(); }

    //可能なら数値（doubleで）を取得する
    public JsonNumber SetDouble(string name, double val)
    {
        JsonValue value = Get(name);
        // Works like SetLong, but SetDouble switches an integer number to the double subtype.
        if (value == null) { return AddDouble(name, val); }
        if (value.Type() != TYPE.NUMBER) { int i = IndexOf(value); value = new JsonNumber(); m_values[i] = value; }

        ((JsonNumber)value).SetDouble(val);
        return (JsonNumber)value;
    }
    public JsonNumber SetDouble(int index, double val)
    {
        JsonValue value = Get(index);
        if (value == null) { return null; }
        if (value.Type() != TYPE.NUMBER) { value = new JsonNumber(); m_values[index] = value; }

        ((JsonNumber)value).SetDouble(val);
        return (JsonNumber)value;
    }
    public double GetDouble(string name)
    {
        JsonValue value = Get(name);
        if (value == null) { return 0; }
        if (value.Type() != TYPE.NUMBER) { return 0; }

        return ((JsonNumber)value).GetDouble();
    }
    public double GetDouble(int index) { if (m_values[index].Type() != TYPE.NUMBER) { return 0; } return ((JsonNumber)m_values[index]).GetDouble(); }

    //可能なら定数を取得する
    public JsonConst SetConst(string name, JsonValue.SUBTYPE val)
    {
        JsonValue value = Get(name);
        // A missing name is appended as a new constant; a mistyped entry is replaced in its slot.
        if (value == null) { return (JsonConst)Add(name, new JsonConst(val)); }
        if (value.Type() != TYPE.CONST) { int i = IndexOf(value); value = new JsonConst(); m_values[i] = value; }

        ((JsonConst)value).m_value = val;
        return (JsonConst)value;
    }
    public JsonConst SetConst(int index, JsonValue.SUBTYPE val)
    {
        JsonValue value = Get(index);
        if (value == null) { return null; }
        if (value.Type() != TYPE.CONST) { value = new JsonConst(); m_values[index] = value; }

        ((JsonConst)value).m_value = val;
        return (JsonConst)value;
    }
    public JsonValue.SUBTYPE GetConst(string name)
    {
        JsonValue value = Get(name);
        // ERROR means the name is missing or its value is not a constant.
        if (value == null) { return JsonValue.SUBTYPE.ERROR; }
        if (value.Type() != TYPE.CONST) { return JsonValue.SUBTYPE.ERROR; }

        return ((JsonConst)value).m_value;
    }
    public JsonValue.SUBTYPE GetConst(int index) { if (m_values[index].Type() != TYPE.CONST) { return JsonValue.SUBTYPE.ERROR; } return ((JsonConst)m_values[index]).m_value; }

    public JsonConst SetBool(string name, bool value) { return SetConst(name, value ? JsonValue.SUBTYPE.TRUE : JsonValue.SUBTYPE.FALSE); }
    public JsonConst SetBool(int index, bool value) { return SetConst(index, value ? JsonValue.SUBTYPE.TRUE : JsonValue.SUBTYPE.FALSE); }
    public bool GetBool(string name)
    {
        JsonValue value = Get(name);
        // A missing name gives false, and so does a NULL or FALSE constant; IsTrue(name) behaves
        // the same way.
        if (value == null) { return false; }

        return value.IsTrue();
    }
    public bool GetBool(int index) { return m_values[index].IsTrue(); }
    public JsonConst SetNull(string name) { return SetConst(name, JsonValue.SUBTYPE.NULL); }
    public JsonConst SetNull(int index) { return SetConst(index, JsonValue.SUBTYPE.NULL); }
    public bool IsNull(string name)
    {
        JsonValue value = Get(name);
        // A missing name gives false, so IsNull separates an explicit null from an absent key: on
        // {"a":null}, IsNull("a") is true and IsNull("b") is false.
        if (value == null) { return false; }

        return value.IsNull();
    }
    public bool IsNull(int index) { return m_values[index].IsNull(); }
    public bool IsTrue(string name)
    {
        JsonValue value = Get(name);
        if (value == null) { return false; }

        return value.IsTrue();
    }
    public bool IsTrue(int index) { return m_values[index].IsTrue(); }
    public bool IsFalse(string name)
    {
        JsonValue value = Get(name);
        if (value == null) { return false; }

        return value.IsFalse();
    }
    public bool IsFalse(int index) { return m_values[index].IsFalse(); }
}
