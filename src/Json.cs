/// <summary>
/// Static helpers the JSON node classes share. Write emits a string one byte per char, keeping the
/// low 8 bits of each, and every stream Serialize method writes its text through it. ToBuffer
/// widens the remaining bytes of a Stream or Asset into a JsonBuffer of chars for the
/// Deserialize(Stream) overloads. Escape and Unescape convert string content. Parse skips ahead to
/// the first '{' or '[' and hands the rest to JsonValue.ParseObj or ParseArray.
/// </summary>
public class Json
{
	public Json() {}
	
	//-----------------------------------------------------------
	//- Stream Handling ---------------------------------
	//-----------------------------------------------------------

	public static void Write(System.IO.Stream stream, string val){
		for(int i=0; i<val.Length; ++i){
			stream.WriteByte( (byte)(val[i]) );
		}
	}
	public static JsonBuffer ToBuffer(System.IO.Stream stream){
		// Takes only the bytes from the current position to the end, so a stream already at its
		// end gives a zero-length buffer.
		int len = (int)(stream.Length-stream.Position);
		byte[] buff = new byte[len];
		stream.Read(buff, 0, len);
		
		JsonBuffer jstream = new JsonBuffer(len);
		for(int i=0; i<len; ++i){
			jstream.data[i] = (char)buff[i];
		}
		return jstream;
	}
	public static JsonBuffer ToBuffer(Asset asset){
		int len = asset.BytesLeft();
		JsonBuffer jstream = new JsonBuffer(len);
		// A zero-length asset skips ReadBytes and returns an empty buffer.
		if(0 < len){
			byte[] buff = new byte[len];
			asset.ReadBytes(buff, len);
			for(int i=0; i<len; ++i){
				jstream.data[i] = (char)buff[i];
			}
		}
		return jstream;
	}
	
	//-----------------------------------------------------------
	//- JSON Utility ---------------------------------
	//-----------------------------------------------------------
	
	public static string Escape(string src){
		if(src.Length == 0){ return string.Empty; }
		
		// The counting pass sizes the output exactly: src.Length plus one per escaped char. For
		// example, the 3-char input a"b has one quote, so the result is 4 chars: a, backslash,
		// quote, b.
		int n=0;
		for(int c=0; c<src.Length; ++c){
			switch(src[c]){
				case '\b':
				case '\t':
				case '\n':
				case '\f':
				case '\r':
				case '"':
				case '\\':
					++n;
					break;
				default:
					break;
			}
		}
		
		char[] tmp = new char[src.Length + n];
		
		int i=0;
		int j=0;
		while(i<src.Length){
			switch(src[i]){
				case '"':
					// An escaped char fills two slots: the backslash goes here and j advances,
					// then its letter goes at j, and the shared ++j below steps past it.
					tmp[j++] = '\\';
					tmp[j] = '"';
					break;
				case '\\':
					tmp[j++] = '\\';
					tmp[j] = '\\';
					break;
				case '\b':
					tmp[j++] = '\\';
					tmp[j] = 'b';
					break;
				case '\f':
					tmp[j++] = '\\';
					tmp[j] = 'f';
					break;
				case '\n':
					tmp[j++] = '\\';
					tmp[j] = 'n';
					break;
				case '\r':
					tmp[j++] = '\\';
					tmp[j] = 'r';
					break;
				case '\t':
					tmp[j++] = '\\';
					tmp[j] = 't';
					break;
				default:
					tmp[j] = src[i];
					break;
			}
			++i;
			++j;
		}
		
		return new string(tmp);
	}
	public static string Unescape(string src){
		if(src.Length == 0){ return string.Empty; }
		
		// Counting skips the char after each backslash it counts, so two backslashes in a row
		// count as one pair. A final lone backslash is not counted and is copied as it is.
		int n=0;
		for(int c=0; c<src.Length; ++c){
			if(src[c] == '\\' && c + 1 < src.Length){
				switch(src[c+1]){
					case '\b':
					case '\t':
					case '\n':
					case '\f':
					case '\r':
					case '"':
					case '\\':
						++n;
						++c;
						break;
					default:
						break;
				}
			}
		}
		
		char[] tmp = new char[src.Length - n];
		
		int i=0;
		int j=0;
		while(i<src.Length){
			if(src[i] == '\\' && i + 1 < src.Length){
				switch(src[i+1]){
					case '\b':
					case '\t':
					case '\n':
					case '\f':
					case '\r':
					case '"':
					case '\\':
						tmp[j] = src[i+1];
						++i;
						break;	
					default:
						tmp[j] = src[i];
						break;
				}
			}
			else{
				tmp[j] = src[i];
			}
			
			++i;
			++j;
		}
		return new string(tmp);
	}
	
	//-----------------------------------------------------------
	//- JSON Parser ---------------------------------
	//-----------------------------------------------------------
	
	public static JsonValue Parse(System.IO.Stream stream){
		if(stream == null){ return null; }
		return Parse(ToBuffer(stream));
	}
	public static JsonValue Parse(JsonBuffer content){
		JsonBuffer stream = content;
		
		// Any leading character that is not '{' or '[' is skipped, and only the first value is
		// parsed, so text after it is left unread. Returns null when no bracket is found or the
		// sub-parser returns -1.
		while( !stream.HasReachedEnd() ){
			char c = stream.ReadChar(0);
			if(c == '{'){
				stream.Add(1);
				
				JsonObj obj = new JsonObj();
				int res = JsonValue.ParseObj(stream, obj);
				if(res == -1){
					return null;
				}
				
				return obj;
			}
			if(c == '['){
				stream.Add(1);
				
				JsonArray array = new JsonArray();
				int res = JsonValue.ParseArray(stream, array, string.Empty, true);
				if(res == -1){
					return null;
				}
				return array;
			}
			stream.Add(1);
		}
		
		return null;
	}
	
	public static JsonObj CreateObj(){
		return new JsonObj();
	}
	public static JsonArray CreateArray(){
		return new JsonArray();
	}
}
