/*
 * Parses a line-based text format of "name : value" statements into a tree of Value objects and
 * keeps loaded trees up to date. Loading runs in two passes: an InputStream reads the primary
 * source and any ">name" includes depth-first into one concatenated text while the scanner turns
 * it into Tokens. ReadStatement and its helpers then walk those tokens with a stack of Scopes; a
 * line ending right after ':' opens a nested object closed by End, and a Constants block supplies
 * values for $name references. Watched files are held by weak reference, and Update reloads those
 * whose source timestamps grew, then calls their handlers. Every public entry point is static and
 * lazily creates one shared instance, which also keeps a 100-entry ring log and can save or
 * restore watched trees in the persistent data directory.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Collections.Generic;
using UnityEngine;

public class ValueDatabase
{
	/// <summary>
	/// Handler type for watches; it receives the same ValueFile object after it has been reparsed
	/// in place.
	/// </summary>
	public delegate void ChangedEventHandler( ValueFile file );

	/// <summary>
	/// Tag kept in Value.type that fixes the runtime type of Value.data: double, String, Vector2,
	/// Vector3, Vector4 or List&lt;Value&gt; for kObject.
	/// </summary>
	public enum ValueType
	{
		kNumber,
		kString,
		kV2,
		kV3,
		kV4,
		kObject,
	}

	// a single DB file
	public class ValueFile
	{
		/// <summary>
		/// Object-typed value named after the resource passed to Load; its data is the list of
		/// top-level values.
		/// </summary>
		public Value		root;
		/// <summary>
		/// Holds the primary file and every file pulled in by an include.
		/// </summary>
		public Dictionary<string, SourceFile>	sources; // key = filename, value = file info
		/// <summary>
		/// Largest source timestamp seen when this file was last parsed; is_out_of_date compares
		/// the current source timestamps against it.
		/// </summary>
		public UInt64		timestamp;

		// if the timestamp of one of our source files has changed, we are out of date
		public bool is_out_of_date
		{
			// Recomputes the maximum over the sources on each read, e.g. stored 100 with sources
			// at 90 and 120 gives true. With no sources the maximum stays 0, so the result is
			// false.
			get
			{
				UInt64 root_timestamp = 0;
				foreach ( KeyValuePair<string, SourceFile> s in sources )
				{
					if ( s.Value.timestamp > root_timestamp )
						root_timestamp = s.Value.timestamp;
				}

				return root_timestamp > timestamp;
			}
		}

		/// <summary>
		/// Same "name in file, line n" format as Value.GetMessageText; v.source must be set.
		/// </summary>
		public string BuildErrorString( Value v )
		{
			return String.Format("{0} in {1}, line {2}", v.name, v.source.name, v.line);
		}
	}

	// Values in DB
	public class Value
	{
		/// <summary>
		/// File the value was read from; the error messages dereference it, so it must not be null
		/// when CheckType fails.
		/// </summary>
		public SourceFile	source;
		public int			line;
		public String		name;
		public ValueType	type;
		/// <summary>
		/// Boxed payload whose runtime type must match type; the As accessors check the tag before
		/// casting.
		/// </summary>
		public object		data;

		/// <summary>
		/// Case-insensitive for ASCII letters only, through the class's own ToLower.
		/// </summary>
		public bool IsCalled( String _name ) { return CompareStringsNoCase( name, _name ); }

		public bool IsNumber()		{ return type == ValueType.kNumber; }
		public bool IsString()		{ return type == ValueType.kString; }
		public bool IsV2()			{ return type == ValueType.kV2; }
		public bool IsV3()			{ return type == ValueType.kV3; }
		public bool IsV4()			{ return type == ValueType.kV4; }
		public bool IsObject()		{ return type == ValueType.kObject; }

		/// <summary>
		/// Numbers are always stored as double; AsInt and AsFloat narrow from it, and the int cast
		/// truncates toward zero, e.g. 2.9 gives 2 and -2.9 gives -2.
		/// </summary>
		public double			AsDouble()	{ CheckType( ValueType.kNumber );	return (double)			data; }
		public int				AsInt()		{ return (int)AsDouble(); }
		public float			AsFloat()	{ return (float)AsDouble(); }
		public String			AsString()	{ CheckType( ValueType.kString );	return (String)			data; }
		public Vector2			AsV2()		{ CheckType( ValueType.kV2 );		return (Vector2)		data; }
		public Vector3			AsV3()		{ CheckType( ValueType.kV3 );		return (Vector3)		data; }
		public Vector4			AsV4()		{ CheckType( ValueType.kV4 );		return (Vector4)		data; }
		public List<Value>		AsObject()	{ CheckType( ValueType.kObject );	return (List<Value>)	data; }


		/// <summary>
		/// Writes the same "name : value" syntax the scanner reads, which is what DumpToFile relies
		/// on for leaf values. Numbers and vectors use the invariant culture, so the decimal
		/// separator is always '.', matching MakeDouble and MakeFloat.
		/// </summary>
		public override String ToString()
		{
			switch ( type )
			{
			case ValueType.kNumber: return String.Format(CultureInfo.InvariantCulture, "{0} : {1}", name, AsDouble());
			case ValueType.kString: return String.Format("{0} : \"{1}\"", name, AsString());
			case ValueType.kV2:		return String.Format(CultureInfo.InvariantCulture, "{0} : ({1},{2})", name, AsV2().x, AsV2().y);
			case ValueType.kV3:		return String.Format(CultureInfo.InvariantCulture, "{0} : ({1},{2},{3})", name, AsV3().x, AsV3().y, AsV3().z);
			case ValueType.kV4:		return String.Format(CultureInfo.InvariantCulture, "{0} : ({1},{2},{3},{4})", name, AsV4().x, AsV4().y, AsV4().z, AsV4().w);
			// Objects are written by DumpToFile as a header plus an End block, so this text is for
			// display only.
			case ValueType.kObject:	return String.Format("{0} : Object", name);
			default:				return String.Format("{0} : ERROR", name);
			}
		}

		/// <summary>
		/// Throws ApplicationException naming the value, expected and actual type, and its source
		/// and line.
		/// </summary>
		public void CheckType( ValueType target )
		{
			if ( type != target )
				throw new ApplicationException(String.Format("{0} is not of type {1}, it is {2} in {3}, line {4}", name, target, type, source.name, line));
		}

		/// <summary>
		/// Same check, but prefixes the caller's message so the error says which lookup failed.
		/// </summary>
		public void CheckType( ValueType target, String error_msg )
		{
			if ( type != target )
				throw new ApplicationException(String.Format("{5}: {0} is not of type {1}, it is {2} in {3}, line {4}", name, target, type, source.name, line, error_msg));
		}

		public string GetMessageText()
		{
			return String.Format( "{0} in {1}, line {2}", name, source.name, line );
		}
	}

	// file information
	public class SourceFile
	{
		/// <summary>
		/// Used as the key in the sources dictionaries and as the base for resolving includes
		/// relative to this file.
		/// </summary>
		public String	name = "";
		/// <summary>
		/// Compared by ValueFile against its stored timestamp to decide whether a reload is due.
		/// </summary>
		public UInt64	timestamp;

		public SourceFile() {}

		/// <summary>
		/// Every read goes through the virtual GetText, and InputStream reads characters through
		/// this property.
		/// </summary>
		public string text { get { return GetText(); } }

		/// <summary>
		/// The base class has no content; a source with empty text is popped by InputStream as soon
		/// as it is inserted.
		/// </summary>
		public virtual String GetText() { return ""; }
	}

	// source file system
	public class SourceDevice
	{
		/// <summary>
		/// Base device that resolves nothing: LoadFile returning null makes LoadInternal report
		/// that the input could not be found.
		/// </summary>
		public SourceDevice() {}

		public virtual SourceFile LoadFile( String _name, SourceFile relative_to = null )
		{
			return null;
		}

		/// <summary>
		/// Returns the part of the referring file's name before its last '/', e.g. "ui/menu" gives
		/// "ui" and "menu" or no file gives "".
		/// </summary>
		public string GetBasePath( SourceFile relative_to )
		{
			if ( relative_to != null )
			{
				int path_end = relative_to.name.LastIndexOf( '/' );
				if ( path_end != -1 )
					return relative_to.name.Substring( 0, path_end );
				else
					return "";
			}
			return "";
		}

		/// <summary>
		/// Joins the include name to the referring file's directory and lowercases the result, e.g.
		/// "Colors" relative to "ui/menu" becomes "ui/colors".
		/// </summary>
		public String GetFullName( String _name, SourceFile relative_to )
		{
			String base_path = GetBasePath( relative_to );
			if ( base_path.Length > 0 )
				return (base_path + "/" + _name).ToLower();
			else
				return _name.ToLower();
		}
	}


	/// <summary>
	/// One frame of the processing stack: statements add values to data, and constants is filled by
	/// at most one Constants block for this scope.
	/// </summary>
	private class Scope
	{
		public String		name = "";
		/// <summary>
		/// -1 marks the root scope, which has no name token.
		/// </summary>
		public Int32		token_idx = -1;
		public List<Value>	data = new List<Value>();
		public List<Value>	constants;
	}

	private enum TokenType
	{
		kName,
		kNumber,
		kStartVector,
		kEndVector,
		kSeparator,
		kLiteral,
		kConstant,
		/// <summary>
		/// Token for ':'.
		/// </summary>
		kDelimeter,
		kConstantBlockStart,
		kEnd,			// 'End' to match 'Constants:'

		/// <summary>
		/// Emitted once per comment or run of line breaks, and once more at the end of input if the
		/// last token was not one.
		/// </summary>
		kEndOfStatement,
	}


	/// <summary>
	/// A token holds a half-open span [start, end) into the concatenated text of all scanned files,
	/// not into its own file, plus the line and source active when it was created.
	/// </summary>
	private struct Token
	{
		public TokenType type;
		public int start;
		public int end;
		public int line;

		public SourceFile source;

		/// <summary>
		/// Span constructor for tokens the scanner has already read.
		/// </summary>
		public Token( TokenType _type, InputStream input, int _start, int _end ) { type = _type; line = input.line; source = input.source; start = _start; end = _end; }
		/// <summary>
		/// Single-character token at the current position, so it must be built before Step moves
		/// past that character.
		/// </summary>
		public Token( TokenType _type, InputStream input ) { type = _type; line = input.line; source = input.source; start = input.position; end = start + 1; }

		public int length { get { return end - start; } }

		/// <summary>
		/// Ordinal comparison of the token's span with other, length first.
		/// </summary>
		public bool Equals( String src_text, String other )
		{
			if ( length != other.Length )
				return false;

			for ( int i=0; i<other.Length; ++i )
			{
				if ( src_text[start+i] != other[i] )
					return false;
			}

			return true;
		}

		/// <summary>
		/// Like Equals but folds ASCII A-Z to lowercase on both sides.
		/// </summary>
		public bool EqualsNoCase( String src_text, String other )
		{
			if ( length != other.Length )
				return false;

			for ( int i=0; i<other.Length; ++i )
			{
				if ( ToLower( src_text[start + i] ) != ToLower( other[i] ) )
					return false;
			}

			return true;
		}

		/// <summary>
		/// Extracts the span; src_text must be the GetFullText result of the stream that produced
		/// the token.
		/// </summary>
		public string GetText( String src_text )
		{
			return src_text.Substring( start, length );
		}
	}

	// stream of characters that points to the current char where the parser is working
	private class InputStream
	{
		/// <summary>
		/// Read position and 1-based line counter within one source file.
		/// </summary>
		public class Node
		{
			public SourceFile	source;
			public int			position;
			public int			line = 1;
		}

		/// <summary>
		/// Every file inserted during one load, keyed by name; a repeated name keeps the first
		/// entry.
		/// </summary>
		public Dictionary<string, SourceFile> sources = new Dictionary<string,SourceFile>();

		/// <summary>
		/// Files currently being read; the top is the innermost include.
		/// </summary>
		private List<Node> stack = new List<Node>();
		private Node last;
		/// <summary>
		/// Collects each character as Step consumes it, so its length is the global position and
		/// token offsets index into it.
		/// </summary>
		private StringBuilder full_text = new StringBuilder();

		public InputStream() {}

		// Once the stack is empty, top is the last file popped, so a token or error at the end of
		// the input still has a line and a source.
		public Node top			{ get { return stack.Count > 0 ? stack[ stack.Count-1 ] : last; } }
		/// <summary>
		/// Line of the file currently being read, or of the last finished file once the input is
		/// exhausted.
		/// </summary>
		public int line			{ get { return top.line; } }
		/// <summary>
		/// Count of characters consumed across all files, not the offset within the current file.
		/// </summary>
		public int position		{ get { return full_text.Length;} }
		public SourceFile source{ get { return top.source; } }

		/// <summary>
		/// Pushes a file so reading continues inside it; when it runs out, reading resumes in the
		/// including file right after the include name. EnsureCapacity only reserves space, and
		/// CleanStack pops the file again at once if it is empty.
		/// </summary>
		public void Insert( SourceFile src )
		{
			if ( !sources.ContainsKey( src.name ) )
				sources.Add( src.name, src );

			Node node = new Node();
			node.source = src;
			stack.Add( node );

			full_text.EnsureCapacity( full_text.Length + src.text.Length );

			CleanStack();
		}

		public bool IsFinished()
		{
			return stack.Count == 0;
		}

		/// <summary>
		/// Pops every exhausted file in turn, so an include ending at the very end of its parent
		/// pops both; last keeps the final popped node for top.
		/// </summary>
		private void CleanStack()
		{
			while ( !IsFinished() && top.position == top.source.text.Length )
			{
				last = top;
				stack.RemoveAt( stack.Count-1 );
			}
		}

		/// <summary>
		/// Precondition: the stream is not finished. Consumes one character from the innermost
		/// file, records it in full_text and pops files that have just run out.
		/// </summary>
		public char Step()
		{
			char c = top.source.text[ top.position ];
			full_text.Append( c );

			// Only '\n' advances the line, so "\r\n" counts once and a lone '\r' does not count.
			if ( c == '\n' )
				++top.line;

			++top.position;

			CleanStack();

			return c;
		}

		/// <summary>
		/// Same precondition as Step; it does not advance.
		/// </summary>
		public char Peek()
		{
			return top.source.text[ top.position ];
		}

		public string GetFullText()
		{
			return full_text.ToString();
		}
	}

	// previous data for watched file
	private class WatchedFile
	{
		/// <summary>
		/// Weak so a watch never keeps a loaded file alive; UpdateWatches drops entries whose
		/// target has been collected.
		/// </summary>
		public WeakReference	value_file;
		/// <summary>
		/// Set when the scan under the lock finds the file out of date, and cleared before the
		/// reload is tried.
		/// </summary>
		public bool				reload_me;
		public event ChangedEventHandler changed;

		/// <summary>
		/// Invokes the handlers only when the file is still alive and at least one handler is
		/// registered.
		/// </summary>
		public void OnChanged()
		{
			if ( value_file.IsAlive && changed != null )
				changed( (ValueFile)value_file.Target );
		}
	}

	public class LogEntry
	{
		public bool		important;
		public String	msg;
	}




	// LOAD -----------------------------------

	private static object lock_object = new object();

	/// <summary>
	/// Created lazily by each static entry point on first use.
	/// </summary>
	public static ValueDatabase _instance;

	/// <summary>
	/// Starts with the Unity device; SetSource or LoadFromDevice can swap it later.
	/// </summary>
	private ValueDatabase()
	{
		source_device = ValueDatabaseDeviceUnity.Instance;
	}

	/// <summary>
	/// Parses a resource into a new ValueFile, watching it when on_change is given. Failures are
	/// logged as important and then rethrown.
	/// </summary>
	public static ValueFile Load( string resource_name, ChangedEventHandler on_change = null )
	{
		if ( _instance == null )
			_instance = new ValueDatabase();

		try
		{
			return _instance.LoadInternal( resource_name, null, on_change );
		}
		catch ( Exception ex )
		{
			AddLog( true, "Failed to load " + resource_name + " with error: " + ex.Message );
			throw ex;
		}
	}

	/// <summary>
	/// Reparses file.root.name into the same ValueFile object, replacing its root, sources and
	/// timestamp. Passing null for on_change means no second watch is added; code holding Values
	/// from the old tree keeps the old data.
	/// </summary>
	public static void Reload( ValueFile file )
	{
		if ( _instance == null )
			_instance = new ValueDatabase();

		try
		{
			_instance.LoadInternal( file.root.name, file, null );
		}
		catch ( Exception ex )
		{
			AddLog( true, "Failed to reload " + file.root.name + " with error: " + ex.Message );
			throw ex;
		}
	}

	/// <summary>
	/// Scans all characters into tokens first, then processes the tokens into Values. It resets the
	/// shared scope stack on each call.
	/// </summary>
	private ValueFile LoadInternal( string resource_name, ValueFile target_file, ChangedEventHandler on_change )
	{
		// scan

		List<Token> tokens = new List<Token>();
		stack = new List<Scope>();
		InputStream stream = new InputStream();

		// The primary file is loaded with no referring file, so only includes are resolved
		// relative to another file's directory.
		SourceFile src_primary = source_device.LoadFile( resource_name );
		if ( src_primary == null )
			throw new ApplicationException( "Could not load input file " + resource_name );

		stream.Insert( src_primary );

		StringBuilder text_builder = new StringBuilder();
		text_builder.EnsureCapacity( 1024 );
		
		// Taken right after Insert, so the root reports the primary file and its first line.
		Value root		= new Value();
		root.name		= resource_name;
		root.line		= stream.line;
		root.type		= ValueType.kObject;
		root.data		= new List<Value>();
		root.source		= stream.source;

		// names as values
		while ( !stream.IsFinished() )
		{
			// skip white space
			while ( IsWhiteSpace( stream ) )
			{
				// Only spaces and tabs are skipped here; line breaks end statements.
				stream.Step();
			}


			// A '#' comment and a line break both end a statement, so "a : 1 # note" works.
			// ReadToNextLine then skips the rest of the line and every following line break, so
			// blank lines add no extra tokens.
			if ( IsComment( stream ) || IsEndOfLine( stream ) )
			{
				// end of statement

				tokens.Add( new Token( TokenType.kEndOfStatement, stream ) );

				// scan to the next line
				ReadToNextLine( stream );
			}
			else if ( IsNameStart( stream ) )
			{
				text_builder.Length = 0;
				int start = stream.position;

				// name or constant
				text_builder.Append( stream.Step() );
				while ( IsName( stream ) )
				{
					text_builder.Append( stream.Step() );
				}

				int end = stream.position;
				String txt = text_builder.ToString();

				// The keywords are matched case-insensitively, so any name spelled "constants" or
				// "END" becomes a keyword token.
				if ( CompareStringsNoCase( txt, "Constants" ) )
				{
					tokens.Add( new Token( TokenType.kConstantBlockStart, stream, start, end ) );
				}
				else if ( CompareStringsNoCase( txt, "End" ) )
				{
					tokens.Add( new Token( TokenType.kEnd, stream, start, end ) );
				}
				else
				{
					tokens.Add( new Token( TokenType.kName, stream, start, end ) );
				}
			}
			else if ( IsNumberStart( stream ) )
			{
				// number
				int start = stream.position;

				stream.Step();
				while ( IsNumber( stream ) )
				{
					stream.Step();
				}

				int end = stream.position;
				tokens.Add( new Token( TokenType.kNumber, stream, start, end ) );
			}
			else if ( PeekIsChar( stream, ':' ) )
			{
				tokens.Add( new Token( TokenType.kDelimeter, stream ) );
				stream.Step();
			}
			else if ( PeekIsChar( stream, ',' ) )
			{
				tokens.Add( new Token( TokenType.kSeparator, stream ) );
				stream.Step();
			}
			else if ( PeekIsChar( stream, '(' ) )
			{
				tokens.Add( new Token( TokenType.kStartVector, stream ) );
				stream.Step();
			}
			else if ( PeekIsChar( stream, ')' ) )
			{
				tokens.Add( new Token( TokenType.kEndVector, stream ) );
				stream.Step();
			}
			else if ( PeekIsChar( stream, '$' ) )
			{
				// The '$' is consumed first, so the constant token spans only the name that
				// FindConstant looks up.
				stream.Step();

				if ( !IsNameStart( stream ) )
					throw ParserException( stream, "Expected constant name" );

				int start = stream.position;
				while ( IsName( stream ) )
				{
					stream.Step();
				}
				int end = stream.position;

				tokens.Add( new Token( TokenType.kConstant, stream, start, end ) );				
			}
			else if ( PeekIsChar( stream, '"' ) )
			{
				// The opening quote is skipped and the span ends before the closing one, so the
				// literal's text has no quotes. There are no escape sequences.
				stream.Step();

				int start = stream.position;
				while ( !PeekIsChar( stream, '"' ) )
				{
					if ( IsEndOfLine( stream ) )
						throw ParserException( stream, "End of line not supported inside literal" );

					stream.Step();
				}
				int end = stream.position;

				tokens.Add( new Token( TokenType.kLiteral, stream, start, end ) );
	
				// skip closing "
				stream.Step();
			}
			else if ( PeekIsChar( stream, '>' ) )
			{
				// insert file 
				stream.Step();

				// After '>', the name may contain letters, digits, '_', '.' and '/'. It is
				// lowercased and cut at its first '.', e.g. ">Common/Colors.txt" loads
				// "common/colors".
				if ( !IsNameStart( stream ) )
					throw ParserException( stream, "Expected file name" );

				text_builder.Length = 0;
				text_builder.Append( stream.Step() );
				while ( IsName( stream ) || PeekIsChar( stream, '.' ) || PeekIsChar( stream, '/' ) )
				{
					text_builder.Append( stream.Step() );
				}
				String actual_filename = text_builder.ToString().ToLower();

				// remove extension
				int dot_idx = actual_filename.IndexOf( '.' );
				if ( dot_idx >= 0 )
				{
					actual_filename = actual_filename.Substring( 0, dot_idx );
				}

				// The not-found exception is thrown inside this try, so the caller sees it wrapped
				// in the "Unable to load" message.
				try 
				{
					// stream.source is still the file that contains the include line, so the
					// device resolves the name relative to it.
					SourceFile src = source_device.LoadFile( actual_filename, stream.source );
					if ( src == null )
						throw ParserException( stream, "Could not find " + actual_filename );

					// The included text is scanned next, in place, before the rest of the
					// including line.
					stream.Insert( src );
				}
				catch ( Exception ex )
				{
					throw ParserException( stream, "Unable to load " + actual_filename + " with error " + ex.Message );
				}
			}
			else if ( !stream.IsFinished() )
			{
				throw ParserException( stream, "Unexpected character '" + stream.Peek() + "'" );
			}
		}

		// finalize
		ValueFile file = (target_file == null) ? new ValueFile() : target_file;
		// The watch is added before processing, on a file that already has its root and sources. A
		// later parse error still leaves the file watched, so Update retries it while it is out of
		// date.
		if ( on_change != null )
		{
			file.root = root; file.sources = stream.sources;
			AddFileWatch( file, on_change );
		}

		// The end of the input ends a statement as a line break does, so a last line without one
		// reads like any other and an empty input gives an empty root.
		if ( tokens.Count == 0 || tokens[tokens.Count-1].type != TokenType.kEndOfStatement )
			tokens.Add( new Token( TokenType.kEndOfStatement, stream ) );

		// Text of every file in the order it was read; every token offset refers to this string.
		String src_text = stream.GetFullText();

		// process
		Scope scope = PushScope(tokens[0]);
		// The root scope is pushed first and stays at the bottom of the stack; top-level values
		// and constants land in it.
		scope.name = resource_name;
		scope.token_idx = -1;

		// Each ReadStatement call consumes at least one token or throws, so the loop always ends.
		int idx = 0;
		while ( idx < tokens.Count )
		{
			ReadStatement( src_text, tokens, ref idx );
		}

		root.data		= scope.data;
		file.root		= root;
		file.sources	= stream.sources;
		// Recomputed as the maximum source timestamp, matching the test in is_out_of_date.
		file.timestamp	= 0;
		foreach ( KeyValuePair<string, SourceFile> s in file.sources )
		{
			if ( s.Value.timestamp > file.timestamp )
				file.timestamp = s.Value.timestamp;
		}

		return file;
	}
	

	// DUMP ----------------------------------------------

	public static void DumpToFile( Value vals, String filename)
	{
		if ( _instance == null )
			_instance = new ValueDatabase();

		_instance.DumpToFileInternal( vals, filename );
	}

	/// <summary>
	/// Creates or overwrites the file and writes the tree with tab indentation.
	/// </summary>
	private void DumpToFileInternal( Value vals, String filename )
	{
		using ( StreamWriter writer = new StreamWriter( filename ) )
		{
			DumpToFile( vals, writer, "" );
		}
	}


	// PROCESSING -----------------------------

	// scope is pushed/popped at <Catgory Name> : and End
	private Scope PushScope( Token curr_token )
	{
		Scope scope = new Scope();
		stack.Add( scope );
		return scope;
	}

	/// <summary>
	/// The caller still holds the popped scope and attaches its data to a value in the scope below.
	/// </summary>
	private Scope PopScope( Token curr_token )
	{
		if ( stack.Count == 0 )
			throw ProcessorException( curr_token, "Internal error: Attempt to pop scope from zero length stack" );

		Scope ret = stack[ stack.Count-1 ];
		stack.RemoveAt( stack.Count-1 );
		return ret;
	}

	/// <summary>
	/// The innermost scope, where the current statement's value is added.
	/// </summary>
	private Scope GetScope( Token curr_token )
	{
		if ( stack.Count == 0 )
			throw ProcessorException( curr_token, "Internal error: Get scope of zero length stack" );

		return stack[ stack.Count-1 ];
	}


	// PARSING -----------------------------

	// character/stream helpers

	private static bool IsWhiteSpace( char c ) { return c == ' ' || c == '\t'; }
	/// <summary>
	/// Each stream overload returns false once the input is finished, so scanning loops stop at the
	/// end instead of reading past it.
	/// </summary>
	private static bool IsWhiteSpace( InputStream s ) { return !s.IsFinished() && IsWhiteSpace( s.Peek() ); }

	private static bool IsComment( char c ) { return c == '#'; }
	private static bool IsComment( InputStream s ) { return !s.IsFinished() && IsComment( s.Peek() ); }

	private static bool IsEndOfLine( char c ) { return c == '\n' || c == '\r'; }
	private static bool IsEndOfLine( InputStream s ) { return !s.IsFinished() && IsEndOfLine( s.Peek() ); }

	private static bool IsAlpha( char c ) { return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'); }
	private static bool IsAlpha( InputStream s ) { return !s.IsFinished() && IsAlpha( s.Peek() ); }

	private static bool IsNumeric( char c ) { return c >= '0' && c <= '9'; }
	private static bool IsNumeric( InputStream s ) { return !s.IsFinished() && IsNumeric( s.Peek() ); }

	private static bool IsNameStart( char c ) { return c == '_' || IsAlpha( c ); }
	private static bool IsNameStart( InputStream s ) { return !s.IsFinished() && IsNameStart( s.Peek() ); }

	private static bool IsName( char c ) { return c == '_' || IsAlpha( c ) || IsNumeric( c ); }
	private static bool IsName( InputStream s ) { return !s.IsFinished() && IsName( s.Peek() ); }

	private static bool IsNumberStart( char c ) { return c == '-' || IsNumeric( c ); }
	private static bool IsNumberStart( InputStream s ) { return !s.IsFinished() && IsNumberStart( s.Peek() ); }

	private static bool IsNumber( char c ) { return c == '.' || IsNumeric( c ); }
	private static bool IsNumber( InputStream s ) { return !s.IsFinished() && IsNumber( s.Peek() ); }

	private static bool PeekIsChar( InputStream s, char c ) { return !s.IsFinished() && s.Peek() == c; }

	// end of line or end of doc
	private static void ReadToNextLine( InputStream txt )
	{
		while ( !txt.IsFinished() )
		{
			if ( IsEndOfLine( txt.Peek() ) )
				break;

			txt.Step();
		}

		// consume whitespace
		while ( IsEndOfLine( txt ) )
		{
			txt.Step();
		}
	}

	// misc

	private static char ToLower( char c )
	{
		// Folds ASCII A-Z by adding 32, e.g. 'A' (65) becomes 'a' (97); all other characters,
		// including non-ASCII letters, are returned unchanged.
		return (c >= 'A' && c <='Z') ? (char)(c - 65 + 97) : c;
	}

	/// <summary>
	/// Ordinal comparison of src_text[start, end) with other, length first.
	/// </summary>
	private static bool CompareRange( String src_text, int start, int end, String other )
	{
		int length = end - start;
		if ( length != other.Length )
			return false;

		for ( int i=0; i<other.Length; ++i )
		{
			if ( src_text[start+i] != other[i] )
				return false;
		}

		return true;
	}

	private static bool CompareRangeNoCase( String src_text, int start, int end, String other )
	{
		int length = end - start;
		if ( length != other.Length )
			return false;

		for ( int i=0; i<other.Length; ++i )
		{
			if ( ToLower(src_text[start+i]) != ToLower(other[i]) )
				return false;
		}

		return true;
	}

	/// <summary>
	/// Shared case-insensitive compare for keywords, IsCalled and constant lookup; strings of
	/// different length never match.
	/// </summary>
	private static bool CompareStringsNoCase( String a, String b )
	{
		if ( a.Length != b.Length )
			return false;

		for ( int i=0; i<a.Length; ++i )
		{
			if ( ToLower(a[i]) != ToLower(b[i]) )
				return false;
		}

		return true;
	}

	private static String GetText( String src_text, int start, int end )
	{
		int length = end - start;
		return src_text.Substring( start, length );
	}

	// error handling

	private static Exception ParserException( InputStream src, String error )
	{
		// Reports the file and line where scanning stopped, which is the file currently being read
		// when an include is open.
		return new ApplicationException( String.Format("Parse error in file {0}, line {1}: {2}", src.source.name, src.line, error ));
	}

	private static Exception ProcessorException( Token token, String error )
	{
		// Offsets refer to the concatenated text, and the reported range is inclusive, e.g. start
		// 10 and end 13 print "characters 10-12".
		return new ApplicationException( String.Format("Process error at {5}: {0}, characters {1}-{2}, token {3}: {4}", token.line, token.start, token.end-1, token.type, error, token.source.name ));
	}

	// DUMP ----------------------------------------------

	private void DumpToFile( Value vals, StreamWriter writer, String indent )
	{
		// Writes each object child as a "name:" header, its children one tab deeper, then "End",
		// and writes leaves through Value.ToString. A non-object argument writes nothing, and
		// constants are not written because they never enter a scope's data.
		if ( vals.IsObject() )
		{
			List<Value> list = vals.AsObject();
			for (int i=0; i<list.Count; ++i)
			{
				if ( list[i].IsObject() )
				{
					writer.WriteLine( String.Format("{0}{1}:", indent, list[i].name ) );
					DumpToFile( list[i], writer, indent + "\t" );
					writer.WriteLine( indent + "End" );
				}
				else
				{
					writer.WriteLine( indent + list[i].ToString() );
				}
			}
		}
	}

	// PARSING -----------------------------

	private void ReadStatement( String txt, List<Token> tokens, ref int idx )
	{
		// Dispatches on a statement's first token. An End token reaches ReadName only when it is
		// followed by ':' inside a scope; a bare End at top level fails there with "Expected ':'
		// after a name".
		switch ( tokens[idx].type )
		{
		case TokenType.kConstantBlockStart:
			ReadConstantBlock( txt, tokens, ref idx );
			break;

		case TokenType.kName:
			ReadName( txt, tokens, ref idx );
			break;

		case TokenType.kEnd:
			ReadName( txt, tokens, ref idx );
			break;

		case TokenType.kEndOfStatement:
			++idx;
			break;

		default:
			throw ProcessorException( tokens[idx], "Unexpected statement" );
		}
	}

	/// <summary>
	/// Reads "Constants:" and the statements up to End into a temporary scope, then stores that
	/// scope's values as the enclosing scope's constants. Since those constants are attached only
	/// after the pop, a $name inside the block can refer only to constants of outer scopes, not to
	/// earlier entries in the same block.
	/// </summary>
	private void ReadConstantBlock( String txt, List<Token> tokens, ref int idx )
	{
		// Needs the keyword, ':' and at least one more token.
		if ( idx + 2 >= tokens.Count )
			throw ProcessorException( tokens[idx], "End of file found before end of constant block" );

		// read constant block name
		if ( tokens[idx+1].type != TokenType.kDelimeter )
			throw ProcessorException( tokens[idx], "Expected ':' after a name" );

		// Rejects a second block in the same scope.
		if ( GetScope(tokens[idx]).constants != null )
			throw ProcessorException( tokens[idx], "Each scope can only define 1 block of constants" );


		Scope scope			= PushScope( tokens[idx] );
		scope.name			= tokens[idx].GetText(txt);
		scope.token_idx		= idx;
		// Skips the keyword and ':', leaving idx on the token after ':'.
		idx += 2;

		// scan to scope
		while ( idx < tokens.Count )
		{
			if ( tokens[idx].type == TokenType.kEnd )
			{
				// end of constants?
				if ( idx+1 == tokens.Count || tokens[idx + 1].type != TokenType.kDelimeter )
				{
					++idx;
					break;
				}
			}

			ReadStatement( txt, tokens, ref idx );
		}

		PopScope(tokens[idx]);

		// store data as constants
		GetScope( tokens[idx] ).constants = scope.data;
	}

	private double MakeDouble( String txt, Token token )
	{
		try 
		{
			// The invariant culture makes '.' the decimal separator; conversion failures are
			// rethrown with the token's location.
			return Convert.ToDouble( token.GetText(txt), CultureInfo.InvariantCulture );
		}
		catch ( Exception ex )
		{
			throw ProcessorException( token, String.Format("Could not convert '{1}' to number with error {0}", ex.Message, token.GetText(txt) ) );
		}
	}

	private float MakeFloat( String txt, Token token )
	{
		try 
		{
			// Single-precision version used for vector components.
			return Convert.ToSingle( token.GetText(txt), CultureInfo.InvariantCulture );
		}
		catch ( Exception ex )
		{
			throw ProcessorException( token, String.Format("Could not convert '{1}' to number with error {0}", ex.Message, token.GetText(txt) ) );
		}
	}

	/// <summary>
	/// Handles "name : X": a line end after ':' opens a nested object, and otherwise X must be a
	/// number, literal, vector or constant. The end-of-statement token added at the end of input
	/// makes the three-token check pass for a final single value.
	/// </summary>
	private void ReadName( String src_text, List<Token> tokens, ref int idx )
	{
		if ( idx+2 >= tokens.Count )
			throw ProcessorException( tokens[idx], "End of file found before end of statement" );

		// read name
		if ( tokens[idx+1].type != TokenType.kDelimeter )
			throw ProcessorException( tokens[idx], "Expected ':' after a name" );
		int name_idx = idx;
		// idx now points at the token after ':'.
		idx += 2;

		switch ( tokens[idx].type )
		{
		case TokenType.kEndOfStatement:
			{
				// start new scope
				Scope scope = PushScope( tokens[name_idx] );
				scope.name = tokens[name_idx].GetText(src_text);
				scope.token_idx = name_idx;

				// recurse scope
				ReadScope( src_text, tokens, ref idx );

				// store scope behind us
				PopScope(tokens[name_idx]);

				// ReadScope leaves idx just past End, so it must still point at a token. This
				// fails when the file ends without End.
				if ( idx < 0 || idx >= tokens.Count )
					throw ProcessorException( tokens[name_idx], "End of file found before reaching end of scope " + scope.name );

				Value val = new Value();
				val.line	= tokens[name_idx].line;
				val.name	= tokens[name_idx].GetText(src_text);
				val.data	= scope.data;
				val.type	= ValueType.kObject;
				val.source	= tokens[name_idx].source;
				// Added to the scope below the one just popped, after its End.
				GetScope( tokens[idx] ).data.Add( val );
			}
			break;

		case TokenType.kNumber:
			{
				Value val	= new Value();
				// The line comes from the value token, while an object value takes its line from
				// its name token.
				val.line	= tokens[idx].line;
				val.name	= tokens[name_idx].GetText(src_text);
				val.data	= MakeDouble( src_text, tokens[idx] );
				val.type	= ValueType.kNumber;
				val.source	= tokens[idx].source;
				GetScope( tokens[idx] ).data.Add( val );

				++idx;
				break;
			}

		case TokenType.kLiteral:
			{
				Value val	= new Value();
				val.line	= tokens[idx].line;
				val.name	= tokens[name_idx].GetText(src_text);
				val.data	= tokens[idx].GetText(src_text);
				val.type	= ValueType.kString;
				val.source	= tokens[idx].source;
				GetScope( tokens[idx] ).data.Add( val );

				++idx;
				break;
			}

		case TokenType.kStartVector:
			{
				// ReadVector leaves idx past ')', so the line and source below come from the token
				// that follows the vector.
				Value val	= ReadVector( src_text, tokens, ref idx );
				val.line	= tokens[idx].line;
				val.name	= tokens[name_idx].GetText(src_text);
				val.source	= tokens[idx].source;
				GetScope( tokens[idx] ).data.Add( val );
				break;
			}

		case TokenType.kConstant:
			{
				Value constant	= FindConstant( src_text, tokens, ref idx );
				Value val	= new Value();
				val.line	= tokens[idx].line;
				val.source	= tokens[idx].source;
				val.name	= tokens[name_idx].GetText(src_text);
				// A copied vector is a boxed struct, but an object constant's List<Value> is
				// shared by reference with the constant.
				val.data	= constant.data;
				val.type	= constant.type;
				GetScope( tokens[idx] ).data.Add( val );

				++idx;
				break;
			}

		default:
			// Reached for input such as "a : b" where the value is a bare name.
			throw ProcessorException( tokens[idx], "Expected end of line, a value or a constant" );
		}
	}

	/// <summary>
	/// Reads statements until an End that is not followed by ':' and leaves idx just past it. If
	/// tokens run out first, idx equals tokens.Count, which ReadName detects.
	/// </summary>
	private void ReadScope( String txt, List<Token> tokens, ref int idx )
	{
		while ( idx < tokens.Count )
		{
			// end of cat?
			if ( tokens[idx].type == TokenType.kEnd )
			{
				if ( idx+1 == tokens.Count || tokens[idx+1].type != TokenType.kDelimeter )
				{
					++idx;
					break;
				}
			}

			ReadStatement( txt, tokens, ref idx );
		}
	}

	/// <summary>
	/// Entered with idx on '('. Each pass steps to a component, reads it and then requires ',' or
	/// ')', e.g. "(1, $w, 3)" gives three floats and a kV3 value.
	/// </summary>
	private Value ReadVector( String txt, List<Token> tokens, ref int idx )
	{
		List<float> vals = new List<float>();

		int start_idx = idx;
		while ( true )
		{
			// Each component needs at least one token after it for the separator or ')'.
			if ( idx+2 >= tokens.Count )
				throw ProcessorException( tokens[idx], "End of file found before end of vector" );

			++idx;

			switch ( tokens[idx].type )
			{
			case TokenType.kNumber:
				{
					vals.Add( MakeFloat( txt, tokens[idx] ) );
					++idx;
					break;
				}

			case TokenType.kConstant:
				{
					Value val = FindConstant( txt, tokens, ref idx );
					if ( !val.IsNumber() )
						throw ProcessorException( tokens[idx], "Vectors can only contain numeric constants" );

					vals.Add( val.AsFloat() );
					// FindConstant leaves idx on the constant token, so this steps to the
					// separator.
					++idx;
					break;
				}

			default:
				throw ProcessorException( tokens[idx], "Expected a number or a constant" );
			}

			if ( tokens[idx].type == TokenType.kSeparator )
				continue;

			if ( tokens[idx].type == TokenType.kEndVector )
				break;

			throw ProcessorException( tokens[idx], "Expected either ',' or ':' " );
		}
	
		// One component, or five or more, is rejected, reporting the '(' token.
		if ( vals.Count < 2 || vals.Count > 4 )
			throw ProcessorException( tokens[ start_idx ], "Vectors must be either 2D, 3D or 4D" );

		Value ret = new Value();
		if ( vals.Count == 2 )
		{
			ret.type = ValueType.kV2;
			ret.data = new Vector2( vals[0], vals[1] );
		}
		else if ( vals.Count == 3 )
		{
			ret.type = ValueType.kV3;
			ret.data = new Vector3( vals[0], vals[1], vals[2] );
		}
		else if ( vals.Count == 4 )
		{
			ret.type = ValueType.kV4;
			ret.data = new Vector4( vals[0], vals[1], vals[2], vals[3] );
		}

		// Moves past ')'.
		++idx;
		return ret;
	}

	/// <summary>
	/// Searches from the innermost scope outward and returns the first case-insensitive match, so
	/// inner constants shadow outer ones. Within one block the earliest definition wins, and idx is
	/// left unchanged.
	/// </summary>
	private Value FindConstant( String txt, List<Token> tokens, ref int idx )
	{
		String name = tokens[idx].GetText(txt);

		for ( int i = stack.Count-1; i >= 0; --i )
		{
			List<Value> vals = stack[i].constants;
			if ( vals != null )
			{
				for ( int j=0; j<vals.Count; ++j )
				{
					if ( CompareStringsNoCase( vals[j].name, name ) )
						return vals[j];
				}
			}
		}

		throw ProcessorException( tokens[idx], String.Format("Could not find constant {0}", name) );
	}




	// MONITOR ------------------------------------------

	private void AddFileWatch( ValueFile file, ChangedEventHandler on_change )
	{
		// Each call adds a new entry, so loading the same file twice with handlers gives two
		// watches.
		WatchedFile data = new WatchedFile();
		data.value_file = new WeakReference( file );
		data.changed += on_change;
		watches.Add( data );
	}

	// Check for any file changes to reload
	private void UpdateWatches()
	{
		lock ( GetLock() )
		{
			// remove any torn down files

			int idx = 0;
			while ( idx < watches.Count )
			{
				if ( watches[idx].value_file.IsAlive )
				{
					ValueFile file = (ValueFile)watches[idx].value_file.Target;

					if ( file.is_out_of_date )
						watches[idx].reload_me = true;

					++idx;
				}
				else
				{
					watches.RemoveAt( idx );
				}
			}
		}

		// reload changed values

		for ( int i=0; i<watches.Count; ++i )
		{
			if ( watches[i].reload_me && watches[i].value_file.IsAlive )
			{
				ValueFile file = (ValueFile)watches[i].value_file.Target;

				try
				{
					AddLog( true, "Reloading " + file.root.name );

					watches[i].reload_me = false;
					Reload( file );

					// Handlers run only after a successful reload.
					watches[i].OnChanged();
				}
				catch ( Exception ex )
				{
					AddLog( true, "Failed to load " + file.root.name + " with error: " + ex.Message );
				}
			}
		}
	}

	/// <summary>
	/// Reloads every live watched file regardless of timestamps and logs any failure instead of
	/// throwing.
	/// </summary>
	private void ReloadAllWatches()
	{
		for ( int i=0; i<watches.Count; ++i )
		{
			if ( watches[i].value_file.IsAlive )
			{
				ValueFile file = (ValueFile)watches[i].value_file.Target;

				try
				{
					AddLog( true, "Reloading " + file.root.name );
					Reload( file );
					watches[i].OnChanged();
				}
				catch ( Exception ex )
				{
					AddLog( true, "Failed to load " + file.root.name + " with error: " + ex.Message );
				}
			}
		}
	}

	/// <summary>
	/// The same object UpdateWatches holds during its scan, so callers can hold it to keep that
	/// pass out.
	/// </summary>
	public static object GetLock() { return lock_object; }
	public static void Update() { if ( _instance == null ) _instance = new ValueDatabase(); _instance.UpdateWatches(); }
	/// <summary>
	/// Compares references, so only a different device object triggers a reload of every watch
	/// through the new device.
	/// </summary>
	public static void SetSource( SourceDevice device ) 
	{ 
		if ( _instance == null ) 
			_instance = new ValueDatabase();

		if ( _instance.source_device != device )
		{
			_instance.source_device = device;
			_instance.ReloadAllWatches();
		}
	}

	public static void AddLog( bool is_important, string message )
	{
		if ( _instance == null )
			_instance = new ValueDatabase();

		_instance.AddLogInternal( is_important, message );
	}

	public static void ClearLog()
	{
		if ( _instance == null )
			_instance = new ValueDatabase();

		_instance.ClearLogInternal();
	}

	/// <summary>
	/// Fills text and updates timestamp only when the important-message counter differs from the
	/// value the caller passes in, and returns true in that case. Keep timestamp between calls;
	/// max_lines 0 means no limit.
	/// </summary>
	public static bool GetImportantLog( ref UInt64 timestamp, ref String text, int max_lines = 0 )
	{
		if ( _instance == null )
			_instance = new ValueDatabase();

		return _instance.GetImportantLogStringIfChangedInternal( ref timestamp, ref text, max_lines );
	}

	/// <summary>
	/// Same contract as GetImportantLog, but over every message.
	/// </summary>
	public static bool GetLog( ref UInt64 timestamp, ref String text, int max_lines = 0 )
	{
		if ( _instance == null )
			_instance = new ValueDatabase();

		return _instance.GetLogStringIfChangedInternal( ref timestamp, ref text, max_lines );
	}


	public static void ClearDevice()
	{
		if ( _instance == null )
			_instance = new ValueDatabase();

		_instance.ClearDeviceInternal();
	}

	public static void LoadFromDevice()
	{
		if ( _instance == null )
			_instance = new ValueDatabase();

		_instance.LoadFromDeviceInternal();
	}

	public static void SaveToDevice()
	{
		if ( _instance == null )
			_instance = new ValueDatabase();

		_instance.SaveToDeviceInternal();
	}


	/// <summary>
	/// The first 100 messages are appended; after that each one overwrites the oldest at log_write,
	/// which then moves to the next oldest. For example, the 101st message replaces index 0 and
	/// log_write becomes 1.
	/// </summary>
	private void AddLogInternal( bool important, string msg )
	{
		lock ( logs )
		{
			log_timestamp++;

			if ( important )
				log_important_timestamp++;

			if ( logs.Count < 100 )
			{
				var item = new LogEntry();
				item.important = important;
				item.msg = msg;
				logs.Add( item );
			}
			else
			{
				logs[log_write].important = important;
				logs[log_write].msg = msg;
				log_write = (log_write+1) % logs.Count;
			}
		}
	}

	/// <summary>
	/// The counters are not reset, so a reader already at the current counter gets false and keeps
	/// its old text until the next message is added.
	/// </summary>
	private void ClearLogInternal()
	{
		lock ( logs )
		{
			logs.Clear();
			log_write = 0;
		}
	}

	/// <summary>
	/// Lists entries oldest first by starting at log_write. Before the buffer fills, log_write is
	/// 0, so this is plain order. With 100 entries and max_lines 10, only the newest ten, i from
	/// 90, are listed.
	/// </summary>
	private bool GetLogStringIfChangedInternal( ref UInt64 timestamp, ref String txt, int max_lines )
	{
		if ( log_timestamp != timestamp )
		{
			StringBuilder sb = new StringBuilder( logs.Count * 100 );
			lock ( logs )
			{
				int min_idx = 0;
				if ( max_lines != 0 && logs.Count > max_lines )
				{
					min_idx = logs.Count - max_lines;
				}

				for ( int i = min_idx; i < logs.Count; ++i )
				{
					int idx = (log_write+i) % logs.Count;
					sb.AppendLine( logs[idx].msg );
				}

				txt = sb.ToString();
				timestamp = log_timestamp;
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// Walks back from the newest entry until max_lines important ones are counted, then lists the
	/// important entries from that point on. For example, with max_lines 2 and important entries at
	/// 50, 80 and 95, the walk stops at 80 and prints 80 and 95.
	/// </summary>
	private bool GetImportantLogStringIfChangedInternal( ref UInt64 timestamp, ref String txt, int max_lines )
	{
		if ( log_important_timestamp != timestamp )
		{
			StringBuilder sb = new StringBuilder( logs.Count * 100 );
			lock ( logs )
			{
				// search for number of important log items needed

				int min_idx = 0;

				if ( max_lines != 0 )
				{
					int important_count = 0;

					for ( int i = logs.Count - 1; i >= 0; --i )
					{
						min_idx = i;
						int idx = ( log_write + i ) % logs.Count;
						if ( logs[idx].important )
							++important_count;

						if ( important_count == max_lines )
							break;
					}
				}

				for ( int i = min_idx; i < logs.Count; ++i )
				{
					int idx = ( log_write + i ) % logs.Count;
					if ( logs[idx].important )
						sb.AppendLine( logs[idx].msg );
				}

				txt = sb.ToString();
				timestamp = log_important_timestamp;
			}

			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Uses Application.persistentDataPath and creates it if missing; if it still does not exist,
	/// logs that and returns the path anyway.
	/// </summary>
	private string GetOrCreateVDBPath()
	{
		String  dir_path	= Application.persistentDataPath;
		if ( !System.IO.Directory.Exists( dir_path ) )
		{
			System.IO.Directory.CreateDirectory( dir_path );
		}

		if ( !Directory.Exists( dir_path ) )
		{
			AddLog( true, "Could not create value database directory: " + dir_path );
		}

		return dir_path;
	}

	/// <summary>
	/// Deletes every file directly in that directory, not only files written by SaveToDevice;
	/// subdirectories are not touched.
	/// </summary>
	private void ClearDeviceInternal()
	{
		String  dir_path = GetOrCreateVDBPath();
		
		String[] filenames = Directory.GetFiles( dir_path );
		for ( int i=0; i<filenames.Length; ++i )
		{
			AddLog( false, "Deleting " + filenames[i] );
			File.Delete( filenames[i] );
		}
	}

	/// <summary>
	/// Temporarily switches to a file-system device rooted at the save directory and reloads each
	/// live watched file that has a saved file of the same name. Includes also resolve through that
	/// device. The previous device is restored afterwards.
	/// </summary>
	private void LoadFromDeviceInternal()
	{
		String dir_path = GetOrCreateVDBPath();

		// reload from file system
		String[] filenames = Directory.GetFiles( dir_path );
		SourceDevice last_device = source_device;

		var new_source	= new ValueDatabaseDeviceFileSystem();
		new_source.source_path = dir_path;
		source_device	= new_source;

		for ( int i=0; i<watches.Count; ++i )
		{
			if ( watches[i].value_file.IsAlive )
			{
				ValueFile file = (ValueFile)watches[i].value_file.Target;

				for ( int j=0; j<filenames.Length; ++j )
				{
					// An exact, case-sensitive match on the root name, which is also the name
					// SaveToDeviceInternal writes under.
					if ( Path.GetFileName( filenames[j] ) == file.root.name )
					{
						try
						{
							AddLog( true, "Loading " + file.root.name + " from device" );
							Reload( file );
							watches[i].OnChanged();
						}
						catch ( Exception ex )
						{
							AddLog( true, "Failed to load " + file.root.name + " with error: " + ex.Message );
						}
					}
				}
			}
		}

		source_device = last_device;
	}

	/// <summary>
	/// Empties the save directory, then writes each live watched file's tree under its root name;
	/// files that are loaded but not watched are not saved.
	/// </summary>
	private void SaveToDeviceInternal()
	{
		// remove saved files
		ClearDeviceInternal();

		// resave
		String dir_path = GetOrCreateVDBPath();

		for ( int i=0; i<watches.Count; ++i )
		{
			if ( watches[i].value_file.IsAlive )
			{
				ValueFile file = (ValueFile)watches[i].value_file.Target;

				AddLog( false, "Saving " + file.root.name + " to " + dir_path + "/" + file.root.name );
				DumpToFile( file.root, dir_path + "/" + file.root.name );
			}
		}
	}


	#region Singleton

	/// <summary>
	/// Resolves primary files and includes for every load.
	/// </summary>
	private SourceDevice	source_device;
	/// <summary>
	/// Scope stack of the load in progress; FindConstant searches it from the top down.
	/// </summary>
	private List<Scope>		stack;
	private List<WatchedFile>		watches = new List<WatchedFile>();
	/// <summary>
	/// At most 100 entries; the log methods lock this list.
	/// </summary>
	private List<LogEntry>			logs = new List<LogEntry>();
	/// <summary>
	/// Once the buffer is full, this is the index of the oldest entry and the next one to
	/// overwrite.
	/// </summary>
	private int				log_write			= 0;
	/// <summary>
	/// Change counters rather than times: they grow by one per message, and the important counter
	/// grows only for important messages.
	/// </summary>
	private UInt64			log_timestamp		= 0;
	private UInt64			log_important_timestamp = 0;

	#endregion
}
