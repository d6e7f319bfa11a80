using System.Globalization;
using System.Text;

/// <summary>
/// Abstract base of every JSON value, plus the shared parser that reads the members of an object
/// or the elements of an array from a JsonBuffer.
/// </summary>
public abstract class JsonValue
{
	public enum TYPE { OBJ, ARRAY, STRING, NUMBER, CONST }
	public enum SUBTYPE { TRUE, FALSE, NULL, ERROR, INTEGER, DOUBLE }

	protected TYPE m_valueType;

	public TYPE Type(){ return m_valueType; }

	//-----------------------------------------------------------
	//- Overridables ---------------------------------
	//-----------------------------------------------------------

	public abstract void Serialize(System.IO.Stream stream, int tab);
	public abstract void Serialize(ref string result);
	public abstract bool Deserialize(JsonBuffer src);
	public abstract bool Deserialize(System.IO.Stream stream);
	public abstract JsonValue Clone();
	public abstract string GetValue();

	// Null, true and false tests; only JsonConst answers true.
	public virtual bool IsNull(){ return false; }
	public virtual bool IsTrue(){ return false; }
	public virtual bool IsFalse(){ return false; }

	public JsonObj AsObj(){ return (Type() == TYPE.OBJ) ? (JsonObj)this : null; }

	//-----------------------------------------------------------
	//- Parser ---------------------------------
	//-----------------------------------------------------------

	/// <summary>
	/// Parses "name" : value pairs starting just after the opening '{' and adds them to obj.
	/// Returns the offset just after the closing '}', or -1 on malformed text.
	/// </summary>
	public static int ParseObj(JsonBuffer src, JsonObj obj){
		SkipSpace(ref src);
		if(src.ReadChar(0) == '}'){ src.Add(1); return src.GetOffset(); }

		while(true){
			SkipSpace(ref src);
			string name = ParseString(ref src);
			if(name == null){ return -1; }

			SkipSpace(ref src);
			if(src.ReadChar(0) != ':'){ return -1; }
			src.Add(1);

			JsonValue value = ParseValue(ref src);
			if(value == null){ return -1; }
			obj.Add(name, value);

			SkipSpace(ref src);
			char c = src.ReadChar(0);
			src.Add(1);
			if(c == '}'){ return src.GetOffset(); }
			if(c != ','){ return -1; }
		}
	}
	/// <summary>
	/// Parses values starting just after the opening '[' and adds them to arr. Returns the offset
	/// just after the closing ']', or -1 on malformed text. name and flag do not affect the parse.
	/// </summary>
	public static int ParseArray(JsonBuffer src, JsonArray arr, string name, bool flag){
		SkipSpace(ref src);
		if(src.ReadChar(0) == ']'){ src.Add(1); return src.GetOffset(); }

		while(true){
			JsonValue value = ParseValue(ref src);
			if(value == null){ return -1; }
			arr.Add(value);

			SkipSpace(ref src);
			char c = src.ReadChar(0);
			src.Add(1);
			if(c == ']'){ return src.GetOffset(); }
			if(c != ','){ return -1; }
		}
	}

	private static void SkipSpace(ref JsonBuffer src){
		while(!src.HasReachedEnd()){
			char c = src.ReadChar(0);
			if(c != ' ' && c != '\t' && c != '\n' && c != '\r'){ return; }
			src.Add(1);
		}
	}

	// Reads one value after optional whitespace; returns null on malformed text.
	private static JsonValue ParseValue(ref JsonBuffer src){
		SkipSpace(ref src);
		char c = src.ReadChar(0);
		switch(c){
			case '{': {
				src.Add(1);
				JsonObj obj = new JsonObj();
				// src is passed by value, so the nested parse hands back where it stopped.
				int ret = ParseObj(src, obj);
				if(ret == -1){ return null; }
				src.Set(ret);
				return obj;
			}
			case '[': {
				src.Add(1);
				JsonArray arr = new JsonArray();
				int ret = ParseArray(src, arr, string.Empty, true);
				if(ret == -1){ return null; }
				src.Set(ret);
				return arr;
			}
			case '"': {
				string str = ParseString(ref src);
				return (str == null) ? null : new JsonString(str);
			}
			case 't': return ParseWord(ref src, "true", SUBTYPE.TRUE);
			case 'f': return ParseWord(ref src, "false", SUBTYPE.FALSE);
			case 'n': return ParseWord(ref src, "null", SUBTYPE.NULL);
		}
		if(c == '-' || ('0' <= c && c <= '9')){ return ParseNumber(ref src); }
		return null;
	}

	private static JsonValue ParseWord(ref JsonBuffer src, string word, SUBTYPE type){
		for(int i=0; i<word.Length; ++i){
			if(src.ReadChar(i) != word[i]){ return null; }
		}
		src.Add(word.Length);
		return new JsonConst(type);
	}

	// -?digits(.digits)?([eE][+-]?digits)? ; integers too large for a long fall back to double.
	private static JsonValue ParseNumber(ref JsonBuffer src){
		int start = src.GetOffset();
		bool isDouble = false;

		if(src.ReadChar(0) == '-'){ src.Add(1); }
		if(SkipDigits(ref src) == 0){ return null; }
		if(src.ReadChar(0) == '.'){
			isDouble = true;
			src.Add(1);
			if(SkipDigits(ref src) == 0){ return null; }
		}
		char e = src.ReadChar(0);
		if(e == 'e' || e == 'E'){
			isDouble = true;
			src.Add(1);
			char sign = src.ReadChar(0);
			if(sign == '+' || sign == '-'){ src.Add(1); }
			if(SkipDigits(ref src) == 0){ return null; }
		}

		string text = new string(src.data, start, src.GetOffset() - start);
		long l;
		if(!isDouble && long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l)){
			return new JsonNumber(l);
		}
		double d;
		if(double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d)){
			return new JsonNumber(d);
		}
		return null;
	}

	private static int SkipDigits(ref JsonBuffer src){
		int n = 0;
		while('0' <= src.ReadChar(0) && src.ReadChar(0) <= '9'){ src.Add(1); ++n; }
		return n;
	}

	// Reads a quoted string starting at its opening '"' and decodes the escapes; returns null on
	// malformed text. Raw control characters inside the quotes are accepted as they are.
	private static string ParseString(ref JsonBuffer src){
		if(src.ReadChar(0) != '"'){ return null; }
		src.Add(1);

		StringBuilder sb = new StringBuilder();
		while(!src.HasReachedEnd()){
			char c = src.ReadChar(0);
			src.Add(1);
			if(c == '"'){ return sb.ToString(); }
			if(c != '\\'){ sb.Append(c); continue; }

			char esc = src.ReadChar(0);
			src.Add(1);
			switch(esc){
				case '"': sb.Append('"'); break;
				case '\\': sb.Append('\\'); break;
				case '/': sb.Append('/'); break;
				case 'b': sb.Append('\b'); break;
				case 'f': sb.Append('\f'); break;
				case 'n': sb.Append('\n'); break;
				case 'r': sb.Append('\r'); break;
				case 't': sb.Append('\t'); break;
				case 'u': {
					int code = 0;
					for(int i=0; i<4; ++i){
						int h = Hex(src.ReadChar(i));
						if(h < 0){ return null; }
						code = code * 16 + h;
					}
					src.Add(4);
					sb.Append((char)code);
					break;
				}
				default: return null;
			}
		}
		return null;
	}

	private static int Hex(char c){
		if('0' <= c && c <= '9'){ return c - '0'; }
		if('a' <= c && c <= 'f'){ return c - 'a' + 10; }
		if('A' <= c && c <= 'F'){ return c - 'A' + 10; }
		return -1;
	}
}
