/*
 * A JSON array node: an ordered list of child JsonValue nodes that serializes as comma-separated
 * children inside brackets, parses through JsonValue.ParseArray and deep-copies itself.
 * Index-based getters return a default (empty string, 0, ERROR or null) when the element has
 * another type. Index-based setters replace such an element with a new node of the right type in
 * the same slot. No index method appends, and an index outside 0..Count()-1 makes the List indexer
 * throw ArgumentOutOfRangeException.
 */
using System.Collections.Generic;

public class JsonArray : JsonValue
{
    //配列要素をリストで格納
    public List<JsonValue> m_values;

    //------------------------
    //- Class Methods --------
    //------------------------

    public JsonArray()
    {
        m_valueType = TYPE.ARRAY;
        m_values = new List<JsonValue>();
    }
    public JsonArray(JsonValue value)
    {
        m_valueType = TYPE.ARRAY;
        m_values = new List<JsonValue>();

        Add(value);
    }

    //------------------------------------------------
    //- 出力 -------------------------
    //------------------------------------------------

    public override void Serialize(System.IO.Stream stream, int tab = 1)
    {
        if (stream == null) { return; }

        Json.Write(stream, "[");
        // The separator is written only between elements, so two elements give [a,b] and an empty
        // array gives []. The tab value is only passed on, one deeper, to the children.
        int count = Count();
        for (int i = 0; i < count; ++i)
        {
            m_values[i].Serialize(stream, tab + 1);

            if (i + 1 < count)
            {
                Json.Write(stream, ",");
            }
        }
        Json.Write(stream, "]");
    }
    public override void Serialize(ref string result)
    {
        // Appends to whatever result already holds, so nested output is built by passing the same
        // string down to each child.
        result += "[";
        int count = Count();
        for (int i = 0; i < count; ++i)
        {
            m_values[i].Serialize(ref result);

            if (i + 1 < count) { result += ","; }
        }

        result += "]";
    }

    //------------------------------------------------
    //- パース -------------------------
    //------------------------------------------------

    public override bool Deserialize(JsonBuffer src)
    {
        // Old elements are dropped before the bracket check, so they are gone even when false is
        // returned. The check reads only the current character and does not skip leading
        // whitespace the way Json.Parse does.
        Clear();
        if (src.ReadChar(0) != '[') { return false; }//先頭チェック

        src.Add(1);
        return (JsonValue.ParseArray(src, this, System.String.Empty, true) != -1);
    }
    public override bool Deserialize(System.IO.Stream stream)
    {
        if (stream == null) { return false; }
        return Deserialize(Json.ToBuffer(stream));
    }

    //ディープコピー
    public override JsonValue Clone()
    {
        // Each child is cloned through its own Clone, so nested arrays and objects are copied
        // level by level and share no nodes with the original.
        JsonArray copy = new JsonArray();
        for (int i = 0; i < Count(); ++i)
        {
            copy.Add(m_values[i].Clone());
        }

        return copy;
    }

    public override string GetValue(){ return System.String.Empty; }
	
    //指定要素を全て消去
    public void Clear() { m_values.Clear(); }
    //要素数を取得する
    public int Count(){ return m_values.Count; }

    //要素を移動する
    public void MoveTo(JsonArray trg)
    {
        if (trg == null) { return; }

        // Nodes are moved by reference, not cloned: trg ends with the same element objects and
        // this array ends empty. Because trg is cleared first, a.MoveTo(a) leaves a empty.
        trg.Clear();
        for (int i = 0; i < Count(); ++i)
        {
            trg.m_values.Add(m_values[i]);
        }

        m_values.Clear();
    }

    //------------------------------------------------
    //- 追加 -------------------------
    //------------------------------------------------

    //Add(文字列型) = Add("文字列名", new JsonString("値")); 
    //Add(数値型)   = Add("数値名"  , new JsonNumber(値));
    //Add(定数型)   = Add("定数名"  , new JsonConst(列挙子));
    //JSONオブジェクトは複数作って、ネスティングさせることが可能
    public JsonValue Add(JsonValue value)
    {
        // A null value is not stored and null is returned, so Add never puts null in the list.
        if (value == null) { return null; }
        m_values.Add(value); return value;
    }

    /// <summary>
    /// Each helper creates the node, adds it and returns it typed so the caller can fill it in. For
    /// example, AddObj().AddString("k", "v") on an empty array serializes as [{"k":"v"}].
    /// </summary>
    public JsonObj AddObj() { return (JsonObj)Add(new JsonObj()); }
    public JsonString AddString(string value) { return (JsonString)Add(new JsonString(value)); }
    public JsonNumber AddLong(long value) { return (JsonNumber)Add(new JsonNumber(value)); }
    public JsonNumber AddDouble(double value) { return (JsonNumber)Add(new JsonNumber(value)); }
    public JsonConst AddBool(bool value) { return (JsonConst)Add(new JsonConst(value ? JsonValue.SUBTYPE.TRUE : JsonValue.SUBTYPE.FALSE)); }
    public JsonConst AddTrue() { return (JsonConst)Add(new JsonConst(JsonValue.SUBTYPE.TRUE)); }
    public JsonConst AddFalse() { return (JsonConst)Add(new JsonConst(JsonValue.SUBTYPE.FALSE)); }
    public JsonConst AddNull() { return (JsonConst)Add(new JsonConst(JsonValue.SUBTYPE.NULL)); }
    public JsonArray AddArray() { return (JsonArray)Add(new JsonArray()); }

    //------------------------------------------------
    //- 要素削除 -------------------------
    //------------------------------------------------

    //指定要素を削除
    public void Remove(int index) { m_values.RemoveAt(index); }
    //インデックス取得
    public int IndexOf(JsonValue value) { for (int i = 0; i < m_values.Count; ++i) { if (m_values[i] == value) { return i; } } return -1; }

    //可能ならオブジェクトを取得する（データがないとき、生成しない）
	public JsonObj FindObj(string subName, string value)
    {
        for (int i = 0; i < m_values.Count; ++i)
        {
            // Non-object elements are skipped and the first matching object is returned. Because
            // GetString gives an empty string for a missing key, FindObj(name, "") also matches
            // objects that lack the key.
            if (m_values[i].Type() != TYPE.OBJ) { continue; }
            if (GetObj(i).GetString(subName) == value) { return GetObj(i); }
        }
        return null;
    }
	//可能ならオブジェクトを取得する（データがないとき、生成しない）
	public JsonObj FindObj(string subName, int value)
    {
        for (int i = 0; i < m_values.Count; ++i)
        {
            // GetInt gives 0 for a missing or non-number key, so FindObj(name, 0) also matches
            // objects without that key.
            if (m_values[i].Type() != TYPE.OBJ) { continue; }
            if (GetObj(i).GetInt(subName) == value) { return GetObj(i); }
        }
        return null;
    }
    //可能ならオブジェクトを取得する（データないとき、生成しない）
    public JsonValue Get(int index) { return m_values[index]; }
    /// <summary>
    /// Returns null instead of throwing when the element is not an object.
    /// </summary>
    public JsonObj GetObj(int index) { if (m_values[index].Type() != TYPE.OBJ) { return null; } return (JsonObj)m_values[index]; }
    public JsonArray GetArray(int index) { if (m_values[index].Type() != TYPE.ARRAY) { return null; } return (JsonArray)m_values[index]; }

    //可能なら文字列を取得する（データがないとき、生成しない）
    public JsonString SetString(int index, string value)
    {
        // An element of another type is replaced in place by a new JsonString, so its position in
        // the array is kept. The index must already exist.
        if (m_values[index].Type() != TYPE.STRING) { m_values[index] = new JsonString(); }
        ((JsonString)m_values[index]).m_value = value;
        return (JsonString)m_values[index];
    }
    public string GetString(int index) { if (m_values[index].Type() != TYPE.STRING) { return string.Empty; } return ((JsonString)m_values[index]).m_value; }

    //可能なら数値（longで）を取得する（データがないとき、生成しない）
    public JsonNumber SetLong(int index, long value)
    {
        if (m_values[index].Type() != TYPE.NUMBER) { m_values[index] = new JsonNumber(); }
        ((JsonNumber)m_values[index]).SetInteger(value);
        return (JsonNumber)m_values[index];
    }
    /// <summary>
    /// Numbers narrow through JsonNumber.GetInt, so a stored double is truncated toward zero.
    /// </summary>
    public int GetInt(int index) { if (m_values[index].Type() != TYPE.NUMBER) { return 0; } return ((JsonNumber)m_values[index]).GetInt(); }
    public long GetLong(int index) { if (m_values[index].Type() != TYPE.NUMBER) { return 0; } return ((JsonNumber)m_values[index]).GetLong(); }

    //可能なら数値（doubleで）を取得する（データがないとき、生成しない）
    public JsonNumber SetDouble(int index, double value)
    {
        if (m_values[index].Type() != TYPE.NUMBER) { m_values[index] = new JsonNumber(); }
        ((JsonNumber)m_values[index]).SetDouble(value);
        return (JsonNumber)m_values[index];
    }
    public double GetDouble(int index) { if (m_values[index].Type() != TYPE.NUMBER) { return 0; } return ((JsonNumber)m_values[index]).GetDouble(); }

    //可能なら定数を取得する
    public JsonConst SetConst(int index, JsonValue.SUBTYPE val)
    {
        if (m_values[index].Type() != TYPE.CONST) { m_values[index] = new JsonConst(); }
        ((JsonConst)m_values[index]).m_value = val;
        return (JsonConst)m_values[index];
    }
    /// <summary>
    /// ERROR marks a non-constant element, keeping it apart from NULL, TRUE and FALSE.
    /// </summary>
    public JsonValue.SUBTYPE GetConst(int index) { if (m_values[index].Type() != TYPE.CONST) { return JsonValue.SUBTYPE.ERROR; } return ((JsonConst)m_values[index]).m_value; }

    public JsonConst SetBool(int index, bool value) { return SetConst(index, value ? JsonValue.SUBTYPE.TRUE : JsonValue.SUBTYPE.FALSE); }
    /// <summary>
    /// Same as IsTrue(index); for a constant, both FALSE and NULL give false.
    /// </summary>
    public bool GetBool(int index) { return m_values[index].IsTrue(); }
    public JsonConst SetNull(int index) { return SetConst(index, JsonValue.SUBTYPE.NULL); }
    public bool IsNull(int index) { return m_values[index].IsNull(); }
    public bool IsTrue(int index) { return m_values[index].IsTrue(); }
    public bool IsFalse(int index) { return m_values[index].IsFalse(); }
}
