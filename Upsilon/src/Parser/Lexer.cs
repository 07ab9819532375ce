/*
 * Turns source text into an immutable array of tokens in one pass. The text is split on '\n' and
 * walked with a line index and a column. Current and Next read the character under and after the
 * cursor, substituting '\n' past a line's end and '\0' past the last line, which ends lexing with
 * an EndOfFile token. Lex drives the loop: LexNext reads one token starting at the cursor and
 * usually leaves the cursor on that token's last character, and Lex then steps one column on.
 * Whitespace is dropped, and when comment saving is on, comment texts are collected and attached
 * to the next local, function or identifier token.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using Upsilon.Text;
using System.Text;

namespace Upsilon.Parser
{
	/// <summary>
	/// Identifier token that also exposes its text as Name; it has no children and passes a null
	/// value to the base token.
	/// </summary>
	public class IdentifierToken : SyntaxToken
	{
		public IdentifierToken(string name, TextSpan position) : base(SyntaxKind.Identifier, position, name, null)
		{
			Name = name;
		}

		public string Name { get; }

		public override SyntaxKind Kind => SyntaxKind.Identifier;

		public override IEnumerable<SyntaxNode> ChildNodes()
		{
			yield break;
		}
	}

	public class Lexer
	{
		/// <summary>
		/// One entry per line of input, without the '\n' separators; a '\r' before a line break
		/// stays in the line and is lexed as whitespace.
		/// </summary>
		private readonly string[] _text;
		private readonly Diagnostics _diagnostics;

		/// <summary>
		/// Zero-based line index into _text; _position is the column within that line and is
		/// briefly -1 after a line break.
		/// </summary>
		private int _linePosition;
		private int _position;

		private bool SaveComments { get; }
		/// <summary>
		/// Comment texts seen since the last kept non-comment token; cleared each time such a token
		/// is added.
		/// </summary>
		private readonly List<string> _activeComments = new List<string>();

		private Lexer(string text, Diagnostics diagnostics, bool saveComments)
		{
			SaveComments = saveComments;
			_text = text.Split(new[] { '\n' });
			_diagnostics = diagnostics;
		}

		/// <summary>
		/// Each call uses a fresh Lexer, so cursor and comment state never carry over between
		/// inputs.
		/// </summary>
		public static ImmutableArray<SyntaxToken> Lex(string text, Diagnostics diagnostics, bool saveComments)
		{
			Lexer lexer = new Lexer(text, diagnostics, saveComments);
			return lexer.Lex();
		}

		private char Current
		{
			get
			{
				int linePos = _linePosition;
				int pos = _position;

				// Reading past the last line yields '\0', the end-of-input marker that LexNext
				// turns into EndOfFile.
				if (linePos >= _text.Length)
					return '\0';

				if (pos >= _text[linePos].Length)
					return '\n';

				return _text[linePos][pos];
			}
		}

		/// <summary>
		/// Follows the same rules as Current, one column ahead; it never looks onto the following
		/// line, so lookahead at a line's end sees '\n'.
		/// </summary>
		private char Next
		{
			get
			{
				int linePos = _linePosition;
				int pos = _position + 1;

				if (linePos >= _text.Length)
					return '\0';

				if (pos >= _text[linePos].Length)
					return '\n';

				return _text[linePos][pos];
			}
		}

		private ImmutableArray<SyntaxToken> Lex()
		{
			ImmutableArray<SyntaxToken>.Builder tokens = ImmutableArray.CreateBuilder<SyntaxToken>();
			while (true)
			{
				SyntaxToken token = LexNext();
				if (token.Kind != SyntaxKind.WhiteSpace)
				{
					switch (token.Kind)
					{
						case SyntaxKind.Comment:
							if (SaveComments)
								_activeComments.Add(token.Value.ToString());
							// Comments are never emitted as tokens; continue skips the column step
							// at the bottom of the loop, and LexComments makes up for it by
							// advancing the cursor itself.
							continue;
						case SyntaxKind.LocalKeyword:
						case SyntaxKind.FunctionKeyword:
						case SyntaxKind.Identifier:
							// ToArray takes a copy because the list is cleared just below; with
							// saving off the array is empty.
							token.CommentData = _activeComments.ToArray();
							break;
					}

					// Any other kept token drops pending comments, so comments attach only when
					// the next non-whitespace token is one of the three kinds above.
					_activeComments.Clear();

					tokens.Add(token);

					// EndOfFile is the only exit from the loop and is added first, so the result
					// always ends with it.
					if (token.Kind == SyntaxKind.EndOfFile)
						break;
				}

				// Moves past the last character the token consumed; after a line break _position
				// is -1, so this lands on column 0 of the next line.
				_position++;
			}

			return tokens.ToImmutable();
		}

		private SyntaxToken LexNext()
		{
			switch (Current)
			{
				case '\0':
					return new SyntaxToken(SyntaxKind.EndOfFile, new TextSpan(_linePosition, _position, _linePosition, _position + 1), "\0", null);
				case '\t':
				case '\r':
				case ' ':
					return new SyntaxToken(SyntaxKind.WhiteSpace, new TextSpan(_linePosition, _position, _linePosition, _position + 1), Current.ToString(), null);
				case '\n':
					_linePosition++;

					int newLinePosition = _position;
					// The cursor is set to column -1 on the new line, so the step in Lex puts it
					// at column 0.
					_position = -1;
					return new SyntaxToken(SyntaxKind.WhiteSpace, new TextSpan(_linePosition, newLinePosition, _linePosition, newLinePosition + 1), "\n", null);
				case '0':
				case '1':
				case '2':
				case '3':
				case '4':
				case '5':
				case '6':
				case '7':
				case '8':
				case '9':
					return LexNumber();

				case '+':
					return new SyntaxToken(SyntaxKind.Plus, new TextSpan(_linePosition, _position, _linePosition, _position + 1), "+", null);
				case '-':
					// Two minus signs start a comment; the cursor is moved onto the second one
					// before LexComments runs.
					if (Next == '-')
					{
						_position++;
						return LexComments();
					}
					return new SyntaxToken(SyntaxKind.Minus, new TextSpan(_linePosition, _position, _linePosition, _position + 1), "-", null);
				case '*':
					return new SyntaxToken(SyntaxKind.Star, new TextSpan(_linePosition, _position, _linePosition, _position + 1), "*", null);
				case '/':
					return new SyntaxToken(SyntaxKind.Slash, new TextSpan(_linePosition, _position, _linePosition, _position + 1), "/", null);
				case '(':
					return new SyntaxToken(SyntaxKind.OpenParenthesis, new TextSpan(_linePosition, _position, _linePosition, _position + 1), "(", null);
				case ')':
					return new SyntaxToken(SyntaxKind.CloseParenthesis, new TextSpan(_linePosition, _position, _linePosition, _position + 1), ")", null);
				case '{':
					return new SyntaxToken(SyntaxKind.OpenBrace, new TextSpan(_linePosition, _position, _linePosition, _position + 1), "{", null);
				case '}':
					return new SyntaxToken(SyntaxKind.CloseBrace, new TextSpan(_linePosition, _position, _linePosition, _position + 1), "}", null);
				case '[':
					return new SyntaxToken(SyntaxKind.OpenBracket, new TextSpan(_linePosition, _position, _linePosition, _position + 1), "[", null);
				case ']':
					return new SyntaxToken(SyntaxKind.CloseBracket, new TextSpan(_linePosition, _position, _linePosition, _position + 1), "]", null);
				case '.':
					return new SyntaxToken(SyntaxKind.FullStop, new TextSpan(_linePosition, _position, _linePosition, _position + 1), ".", null);
				case ',':
					return new SyntaxToken(SyntaxKind.Comma, new TextSpan(_linePosition, _position, _linePosition, _position + 1), ",", null);
				case '#':
					return new SyntaxToken(SyntaxKind.PoundSign, new TextSpan(_linePosition, _position, _linePosition, _position + 1), "#", null);
				case '%':
					return new SyntaxToken(SyntaxKind.PercentSign, new TextSpan(_linePosition, _position, _linePosition, _position + 1), "%", null);
				case '^':
					return new SyntaxToken(SyntaxKind.RoofSign, new TextSpan(_linePosition, _position, _linePosition, _position + 1), "^", null);
				case '"':
				case '\'':
					return LexString(Current);

				case '=':
					if (Next == '=')
					{
						// For two-character operators the cursor is moved onto the second
						// character, and the span starts one column back so it covers both.
						_position++;
						return new SyntaxToken(SyntaxKind.EqualsEquals, new TextSpan(_linePosition, _position - 1, _linePosition, _position + 1), "==", null);
					}
					return new SyntaxToken(SyntaxKind.Equals, new TextSpan(_linePosition, _position, _linePosition, _position + 1), "=", null);
				case '~':
					if (Next == '=')
					{
						_position++;
						return new SyntaxToken(SyntaxKind.TildeEquals, new TextSpan(_linePosition, _position - 1, _linePosition, _position + 1), "~=", null);
					}
					return new SyntaxToken(SyntaxKind.Tilde, new TextSpan(_linePosition, _position, _linePosition, _position + 1), "~", null);
				case '<':
					if (Next == '=')
					{
						_position++;
						return new SyntaxToken(SyntaxKind.LessEquals, new TextSpan(_linePosition, _position - 1, _linePosition, _position + 1), "<=", null);
					}
					return new SyntaxToken(SyntaxKind.Less, new TextSpan(_linePosition, _position, _linePosition, _position + 1), "<", null);
				case '>':
					if (Next == '=')
					{
						_position++;
						return new SyntaxToken(SyntaxKind.GreaterEquals, new TextSpan(_linePosition, _position - 1, _linePosition, _position + 1), ">=", null);
					}
					return new SyntaxToken(SyntaxKind.Greater, new TextSpan(_linePosition, _position, _linePosition, _position + 1), ">", null);
			}

			// A name begins with a letter or an underscore; digits never reach this point because
			// the number cases above take them.
			if (char.IsLetter(Current) || Current == '_')
				return LexIdentifierOrKeyword();

			else
			{
				// An unknown character is logged and becomes an empty BadToken one column wide;
				// lexing then continues with the next character.
				_diagnostics.LogBadCharacter(new TextSpan(_linePosition, _position, _linePosition, _position + 1), SyntaxKind.Identifier);

				return new SyntaxToken(SyntaxKind.BadToken, new TextSpan(_linePosition, _position, _linePosition, _position + 1), "", null);
			}
		}

		/// <summary>
		/// Reads digits, full stops and underscores after the first digit and leaves the
		/// underscores out of the text. For 1_000 the text is 1000 and the value is the long 1000,
		/// while the span covers all five characters.
		/// </summary>
		private SyntaxToken LexNumber()
		{
			int start = _position;
			bool hasPeriod = false;

			StringBuilder text = new StringBuilder();
			text.Append(Current);

			while (char.IsDigit(Next) || Next == '.' || Next == '_')
			{
				if (Next == '.')
				{
					if (hasPeriod)
					{
						// A second full stop ends the number as a BadToken; the cursor is still
						// before that full stop, so it is lexed next as a FullStop token. For
						// 1.2.3 this gives a BadToken, a FullStop, then the number 3.
						_diagnostics.LogBadCharacter(new TextSpan(_linePosition, _position, _linePosition, _position + 1), SyntaxKind.Number);
						return new SyntaxToken(SyntaxKind.BadToken, new TextSpan(_linePosition, _position, _linePosition, _position + 1), "", null);
					}
					hasPeriod = true;
				}

				if (Next != '_')
					text.Append(Next);

				_position++;
			}

			object value;

			// A full stop makes the value a double parsed with the invariant culture; otherwise
			// the value must fit in a long, or it is reported as too large and returned as a
			// BadToken.
			if (hasPeriod)
				value = double.Parse(text.ToString(), CultureInfo.InvariantCulture);
			else if (long.TryParse(text.ToString(), out var longValue))
				value = longValue;
			else
			{
				_diagnostics.LogError($"Number '{text}' is too large", new TextSpan(_linePosition, start, _linePosition, _position + 1));
				return new SyntaxToken(SyntaxKind.BadToken, new TextSpan(_linePosition, start, _linePosition, _position + 1), "", null);
			}

			return new SyntaxToken(SyntaxKind.Number, new TextSpan(_linePosition, start, _linePosition, _position + 1), text.ToString(), value);
		}

		/// <summary>
		/// The string may open with either quote character, and only that same character closes it.
		/// </summary>
		private SyntaxToken LexString(char current)
		{
			int start = _position;
			StringBuilder text = new StringBuilder();

			while (true)
			{
				_position++;

				// Strings cannot span lines: reaching the end of the line or of the input stops
				// the scan without a closing quote.
				if (Current == '\0' || Current == '\n')
					break;

				// A backslash followed by the opening quote adds the quote itself and skips both
				// characters; any other backslash is kept as written. For 'it\'s' the value is
				// it's.
				while (Current == '\\' && Next == current)
				{
					text.Append(current);
					_position += 2;
				}

				if (Current == current)
					break;

				text.Append(Current);
			}

			// A missing closing quote is logged, but a String token is still returned with the
			// text read so far.
			if (Current != current)
			{
				_diagnostics.LogBadCharacter(new TextSpan(_linePosition, _position, _linePosition, _position + 1), current, Current);
			}

			string value = text.ToString();
			// Text always uses double quotes, whatever quote opened the string; Value holds the
			// unquoted content.
			return new SyntaxToken(SyntaxKind.String, new TextSpan(_linePosition, start, _linePosition, _position + 1), "\"" + value + "\"", value);
		}

		/// <summary>
		/// Reads a run of letters, digits and underscores and asks SyntaxKeyWords whether it is a
		/// keyword. Plain names become an IdentifierToken, the return keyword a ReturnSyntaxToken,
		/// and other keywords plain tokens.
		/// </summary>
		private SyntaxToken LexIdentifierOrKeyword()
		{
			int spanStartLine = _linePosition;
			int spanStart = _position;
			StringBuilder text = new StringBuilder();
			text.Append(Current);

			while (char.IsLetterOrDigit(Next) || Next == '_')
			{
				text.Append(Next);
				_position++;
			}

			SyntaxKind kind = SyntaxKeyWords.GetSyntaxKind(text.ToString());
			string value = text.ToString();
			if (kind == SyntaxKind.Identifier)
			{
				return new IdentifierToken(value, new TextSpan(spanStartLine, spanStart, _linePosition, _position + 1));
			}
			else if(kind == SyntaxKind.ReturnKeyword)
			{
				// The flag records whether a line break, LF or CRLF, follows the keyword.
				return new ReturnSyntaxToken(new TextSpan(_linePosition, spanStart, _linePosition, _position + 1), Next == '\n' || Next == '\r');
			}

			return new SyntaxToken(kind, new TextSpan(_linePosition, spanStart, _linePosition, _position + 1), value, null);
		}

		private SyntaxToken LexComments()
		{
			// Entered with the cursor on the second minus; this step moves it to the first
			// character of the comment body.
			_position++;

			int spanStartLine = _linePosition;
			int spanStart = _position;
			StringBuilder text = null;
			if (SaveComments)
			{
				text = new StringBuilder();
				// A single space right after the two minus signs is left out of the saved text.
				if (Current != ' ')
					text.Append(Current);
			}

			// The scan stops before the first character of Environment.NewLine, a '\n' or the end
			// of input, so the comment runs to the end of its line.
			while (Next != Environment.NewLine[0] && Next != '\n' && Next != '\0')
			{
				// With saving off, text is null, so characters are skipped without being collected
				// and the token's value is null.
				text?.Append(Next);
				_position++;
			}

			string value = text?.ToString();
			// Moves onto the line break after the comment; Lex skips its own column step after a
			// comment, so the next LexNext starts here and handles the break.
			_position++;
			return new SyntaxToken(SyntaxKind.Comment, new TextSpan(spanStartLine, spanStart, _linePosition, _position + 1), _position - spanStart, value);
		}
	}
}
