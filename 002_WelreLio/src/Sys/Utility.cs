/*
 * Provides static string, path, URL, comparison and Unicode helpers on one class. Most constant
 * text (patterns, prefixes, reserved names, character tables) comes from Decode, which XORs each
 * character with a sequence derived from a key, so those values exist only at run time. Two
 * 65536-entry lookup tables are shared static state, built on the first call to
 * ReplaceDigitSeparators or FoldCharacters. CompareNatural chains StripNumberPrefix,
 * ReplaceDigitSeparators, SplitTrailingDigits and CompareToken to order strings by their embedded
 * numbers, and NaturalStringComparer exposes that ordering as an IComparer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace WelreLio.Sys {
	public static class Utility {
		/// <summary>
		/// Indexed by character code; an entry is true when that character appears in
		/// NumberSeparators. Stays null until InitNumberSeparators runs on the first
		/// ReplaceDigitSeparators call.
		/// </summary>
		private static bool[] numberSeparatorFlags = null!;

		/// <summary>
		/// Maps every character code to its folded form. Stays null until InitFoldMap runs on the
		/// first FoldCharacters call.
		/// </summary>
		private static char[] foldMap = null!;

		public static string ResolveLanguage( string requested, List<string> available,
			string fallback ) {
			// A null request, or the default token, selects the current culture's name. That name
			// can be empty for the invariant culture, which is why the next check falls back.
			string language = requested != DefaultLanguageToken && requested != null
				? requested
				: CultureInfo.CurrentCulture.Name;
			if ( language == "" ) {
				language = fallback;
			}

			string? match = null;
			// The scan starts at index 1, so available[0] is never matched. An exact match returns
			// at once; otherwise the last entry sharing the first two characters wins. For
			// example, "de-AT" against ["x", "de-DE", "de-CH"] yields "de-CH".
			for ( int i = 1; i < available.Count; i++ ) {
				if ( available[i] == language ) {
					return language;
				}

				// Substring(0, 2) needs both strings to have at least two characters; a shorter
				// one throws ArgumentOutOfRangeException.
				if ( available[i].Substring( 0, 2 ) == language.Substring( 0, 2 ) ) {
					match = available[i];
				}
			}

			if ( match == null ) {
				return fallback;
			}

			return match;
		}

		public static bool IsBlank( string? value ) {
			return string.IsNullOrWhiteSpace( value );
		}

		public static string GetFirstName( string? name )
		{
			if ( IsBlank( name ) ) {
				return "";
			}

			name = name!.Trim();
			// A dagger counts as a word break. Input that is only "†" becomes " ", splits into
			// nothing and returns "" through the parts check below.
			name = name.Replace( '†', ' ' );
			if ( name.IndexOfAny( new char[] { ' ', '\n', '\r' } ) < 0 ) {
				return name;
			}

			string[] parts = name.Split( new char[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries );
			if ( parts.Length < 1 ) {
				return "";
			}

			return parts[0];
		}

		public static string? FormatCount( int? count ) {
			// Null and zero both produce null, so callers can omit the text entirely. Negative
			// counts take the general branch.
			if ( !count.HasValue || count == 0 ) {
				return null;
			}

			if ( count == 1 ) {
				return Decode( "MEL³º¡¨", "9<þùq/q" );
			}

			// Any count other than 0 and 1 is a fixed prefix followed by the number, formatted
			// with a fixed format string.
			return Decode( "Ä", "m\u008C$ÉqaÝÆlåÞi" ) +
			       count.Value.ToString( Decode( "\u0001¸", ")=NÄÃuÐö\u001BªÍ§r" ) );
		}

		public static bool IsFilteredText( string? text ) {
			if ( text == null ) {
				return false;
			}

			// Text over 1000 characters counts as filtered without any content check.
			if ( text.Length > 1000 ) {
				return true;
			}

			text = text.ToLower();
			// Returns true when either marker is present, or when visible characters remain after
			// StripBoilerplate. Matching is done on a lowercased copy.
			if ( !ContainsKnownMarker( text ) &&
			     !ContainsSpecialMarker( text ) &&
			     !HasVisibleCharacters( StripBoilerplate( text ) ) ) {
				return false;
			}

			return true;
		}

		private static bool ContainsKnownMarker( string text ) {
			if ( text.IndexOf( Decode( "·ûôÇ", "" ) ) != -1 ) {
				return true;
			}

			if ( text.IndexOf( Decode( "¬øüÏÉÐÎ", "CRN¬+8" ) ) != -1 ) {
				return true;
			}

			if ( text.IndexOf( Decode( "", "" ) ) != -1 ) {
				return true;
			}

			if ( text.IndexOf( Decode( "+mF^ZJ5", "I\u0004N{ã8åò\u0013" ) ) != -1 ) {
				return true;
			}

			if ( text.IndexOf( Decode( "L\u001E\u0010õùç", "\u0087`8Pº\u0091\r»d" ) ) != -1 ) {
				return true;
			}

			if ( text.IndexOf( Decode( "Ækobvs@", "" ) ) != -1 ) {
				return true;
			}

			return false;
		}

		private static bool HasVisibleCharacters( string? text ) {
			if ( text == null ) {
				return false;
			}

			// Trim already removes leading white space, including U+00A0, so any non-empty trimmed
			// string returns true at its first character.
			text = text.Trim();
			int length = text.Length;
			char[] chars = text.ToCharArray();
			for ( int i = 0; i < length; i++ ) {
				char ch = chars[i];
				if ( ch != ' ' && ch != '\n' && ch != '\r' && ch != '\t' && ch != 160 ) {
					return true;
				}
			}

			return false;
		}

		private static string Decode( string encoded,
			string key ) {
			// The seed is the sum of the first four key characters, wrapped to 16 bits by the char
			// cast.
			char seed = (char)( key[0] + key[1] + key[2] +
			                    key[3] );
			char[] chars = encoded.ToCharArray();
			for ( int i = 0; i < chars.Length; i++ ) {
				// The % binds tighter than ^, so each character is XORed with (seed + 7i) mod 255.
				// With seed 300, index 2 uses (300 + 14) % 255 = 59. Applying the same key twice
				// restores the input, and the output always has the input's length.
				chars[i] = (char)( chars[i] ^ ( seed + i * 7 ) % 255 );
			}

			return new string( chars );
		}

		private static string StripBoilerplate( string text ) {
			try {
				// The replacements run strictly in order, and each one sees the previous result,
				// so reordering them changes what is removed. Several patterns are matched
				// case-insensitively.
				string result = text.Replace( Decode( "5", "R4\u0098\u0019EóáC\u009Bg\\[¯±z`Þt" ),
					Decode( "Þ", "Ñc\u0004Å@cÂ\u0081f" ) );
				result = result.Replace( Decode( "ð", "" ), Decode( "J", "÷?\r&n\u000CB²\u008Eå" ) );
				result = result.Replace( Decode( "¨", "" ), string.Empty );
				result = Regex.Replace( result, Decode( "", "÷ÊÆ\t\u0080\r\u0006" ), Decode( "\u0092", "\u0081á\u00A0®{!\u0004" ) );
				result = Regex.Replace( result,
					Decode( "\u008B\u0092\u0099àçîõüÃÊÍÐ .$}yBN\u0019cax\u0010}q\\", "´·\u0091\u00ADû\u0017rÆá" ),
					Decode( "x#78\u0004Y", "\u0010¤f)È\u001FÓ" ),
					RegexOptions.IgnoreCase );
				result = Regex.Replace( result,
					Decode( "ÇÎÕÜ$+29\0\u0007\u0006\t\u0014cc{ppOETR¨áõöú\u008D\u008C\u009A\u0090ÿá", " tña'\u0016N§" ),
					Decode( "MW\u0017ãìð¥", "" ),
					RegexOptions.IgnoreCase );
				result = Regex.Replace( result, Decode( "\u0084\u008FÒ¤©«èôÊÁÚÅ.`jwy\u001A\u0002", "" ), string.Empty,
					RegexOptions.IgnoreCase );
				result = Regex.Replace( result, Decode( "", "" ),
					Decode( "FòëýÿíÐ\u0095", "" ),
					RegexOptions.IgnoreCase );
				result = Regex.Replace( result, Decode( "", "×cä\u0007T" ),
					Decode( "0<iBZFFIz", "µ}à÷þ\u001F\u0099k^l" ),
					RegexOptions.IgnoreCase );
				result = Regex.Replace( result, Decode( "`gnu|CJQX_®±çøÐÀÀÃ\u0080ìâùòÝÇ\u009C\u0095\u008Fl|g$\u0008", "\u001Diù¿8" ),
					string.Empty, RegexOptions.IgnoreCase );
				result = Regex.Replace( result,
					Decode( "*18?\u0006\r\u0014\u001Bbil\u007F~LF\0\u000Eøäê¾Æú\u0095ï\u0090êù", "¯=ÑKYÈ¶!" ),
					Decode( "'Q]I[[{", "" ), RegexOptions.IgnoreCase );
				result = Regex.Replace( result,
					Decode( "\u0085\u008C\u0093\u009AáèïöýÄÃÎÑ!!%>2\r\u0003\u0012\u0010j4:,0\u0006BQQU¸¤", "µz®ÆTý®£À\u0003N" ),
					Decode( "\n\u00127?+5\u0005Y", "" ), RegexOptions.IgnoreCase );
				result = Regex.Replace( result, Decode( "!,dj\\@V\u0004hfe~aK\u0018\u0006\0ìâ°¼", "4#Àð¸vÅ " ),
					string.Empty, RegexOptions.IgnoreCase );
				result = Regex.Replace( result, Decode( "", "Ö|¥\u0098ÙsÁÚ¹5:d\u001A" ),
					Decode( "ø", "" ), RegexOptions.IgnoreCase );
				result = Regex.Replace( result,
					Decode( "æíôûÂÉÐ×Þ&1<;\u000B\u0003RE\u0016eeyd", "Í3Æþ©\u0098ó\u0007î¹" ),
					Decode( "\u0016", "" ), RegexOptions.IgnoreCase );
				result = Regex.Replace( result, Decode( "", "ùý\u0081µ\u0093p*DÞ" ),
					Decode( "u", "ü(\u000FD<" ), RegexOptions.IgnoreCase );
				result = Regex.Replace( result, Decode( "", "\"ÁKÏL²B" ),
					Decode( "\u0011.", "R\u0010Cv¢=\u001E\u000B÷è8ú" ), RegexOptions.IgnoreCase );
				result = Regex.Replace( result,
					Decode( "LSZ¡¨¯¶½\u0084\u008B\u008E\u0091àîä¡®Ë±¯Æ].$+", ";«ä\u00A0\u001A" ),
					Decode( "¾·", "gÒ\u0094äW >ðÆõ" ), RegexOptions.IgnoreCase );
				result = Regex.Replace( result, Decode( "óúÁÈÏÖÝ%,3&\t\u0008\u0006\u001CMl\u0010\u000Cg=NDK", "" ),
					Decode( "\u0092«", "ä£ö ÕW[\u0095\u0091E½y" ), RegexOptions.IgnoreCase );
				result = Regex.Replace( result, Decode( "}DKRY\u00A0§®µ¼\u009Fñï\u0086âìó", "\u0087\u001B°\ny" )
					, string.Empty, RegexOptions.IgnoreCase );
				result = Regex.Replace( result, Decode( "", "" ),
					Decode( "æ", "\u009EáwÎ\u008A©P" ), RegexOptions.IgnoreCase );
				result = Regex.Replace( result, Decode( "", "" ),
					Decode( "óðÁ", "" ), RegexOptions.IgnoreCase );
				result = Regex.Replace( result,
					Decode( "ÇÎÕÜ$+29\0\u0007\u0008YO\";$7d",
						"\u0095TB»n+¸jcþø\u001C" ), Decode( "ô", "Ì]ØÅí\u001F\u000BãØa\u009C" ),
					RegexOptions.IgnoreCase );
				result = Regex.Replace( result, Decode( "", "õ>\u00157ÍS" ),
					Decode( "\u0013", "Z}&/\u008E\u0013o" ), RegexOptions.IgnoreCase );
				result = Regex.Replace( result, Decode( "", "z%Ã¡¿hb#\u00185\u0001M" ),
					Decode( "`;;t", "¼ÏëÏÎÇ\u001FktÑ" ),
					RegexOptions.IgnoreCase );
				result = Regex.Replace( result, Decode( "", "" ),
					Decode( "\u009C", "~ó3\u000EÃtÔ" ), RegexOptions.IgnoreCase );
				result = Regex.Replace( result, Decode( "w~ELSZ¡¨¯¶»Èß\u0089", "0\u009CÁÈm;n_8" ),
					Decode( "\u0084", "" ), RegexOptions.IgnoreCase );
				result = Regex.Replace( result, Decode( "", "x\u0008¤ò¤]\u0093óA" ),
					Decode( "\u009E", "Ò6o(Dm\u0005\u008DÂªþå" ), RegexOptions.IgnoreCase );
				result = Regex.Replace( result,
					Decode( "Û#*18?\u0006\r\u0014\u001Bd*?''^", "þ¢\u001B?\u001BPµÔ³" ),
					Decode( "}?J", "¯.~ø}o¿\u008C" ), RegexOptions.IgnoreCase );
				result = Regex.Replace( result, Decode( "", "\u0081+$¨gD\u0090ÈÇ\u00A0Cö\u0081" ),
					Decode( "Ñs!", "" ), RegexOptions.IgnoreCase );
				result = Regex.Replace( result, Decode( "", "" ), string.Empty,
					RegexOptions.IgnoreCase );
				result = result.Replace( Decode( "Æ", "P\u008F×\u0015ï" ),
					Decode( "\u008B", "³\u0015\u000B²Ý²ÄÎ A·C" ) );
				result = Regex.Replace( result, Decode( "A}^V¥¥¸²¬\u0081", "" ),
					Decode( "JC", "½W\u0004.m\u0008`" ), RegexOptions.IgnoreCase );
				result = Regex.Replace( result, Decode( "\u0099±\u0096îíýðÊàÙ", "¡b8u½lü}\u0001¼" ),
					Decode( "©®", "zöÎ`(" ), RegexOptions.IgnoreCase );
				result = Regex.Replace( result, Decode( "", "K8÷\u0099\u0002ßRÉp" ),
					Decode( "\u0081\u0082", "" ), RegexOptions.IgnoreCase );
				result = Regex.Replace( result, Decode( "\u0004>\u0013ihf}umB", "[ìäþá\u0002ZX*\u009AÔK®\u0004Ñ" ),
					Decode( "ÏÀ", "··\u0094¾Y" ), RegexOptions.IgnoreCase );
				result = Regex.Replace( result,
					Decode( "\u009C¶ëáÙþõÍáÚ", "" ),
					Decode( "\u0097¬", "Q©0oã·\u0017\u0080" ), RegexOptions.IgnoreCase );
				result = Regex.Replace( result, Decode( "", "" ),
					Decode( "àý", "ÛÖÙa\u0088¬3\u008F±5W\u0099Îë%" ), RegexOptions.IgnoreCase );
				string firstRun = Decode( "", "5\u0008hà|3" );
				string secondRun = Decode( "", "" );
				// firstRun and secondRun each grow by one character per pass, so later passes
				// replace longer runs. The bound re-reads result.Length, which moves as
				// replacements shorten or lengthen the text.
				for ( int i = 0; i < result.Length; i++ ) {
					result = result.Replace( firstRun, Decode( ":3", "ªÅ\u0089=fZ6" ) );
					result = result.Replace( secondRun, Decode( "af\u007Ft", "zì¦Z\nw¶Öì1[" ) );
					firstRun += Decode( "0", "èÉ\u0019qñ" );
					secondRun += Decode( "h", "`n_3¢«\u000F" );
				}

				return result;
			}
			catch {
				return text;
			}
		}

		private static bool ContainsSpecialMarker( string text ) {
			return text.IndexOf( Decode( "\u008CÃß§\u00A0¶", "\u00A0s\u009EýÚ\u001F" ) ) >= 0;
		}

		public static bool IsAllDigits( string value ) {
			string text = value;
			// char.IsDigit accepts any Unicode decimal digit, not only ASCII. An empty string
			// returns true.
			for ( int i = 0; i < text.Length; i++ ) {
				if ( !char.IsDigit( text[i] ) ) {
					return false;
				}
			}

			return true;
		}

		private static int CompareToken( string left, string right ) {
			bool leftNumeric = IsAllDigits( left );
			bool rightNumeric = IsAllDigits( right );
			// StrictNumericCompare is false, so only the else branch runs.
			if ( StrictNumericCompare ) {
				if ( !leftNumeric && !rightNumeric ) {
					return left.CompareTo( right );
				}

				if ( !leftNumeric ) {
					return 1;
				}

				if ( !rightNumeric ) {
					return -1;
				}
			}
			else
			{
				// Two non-numeric tokens compare with the current culture's string ordering.
				if ( !leftNumeric && !rightNumeric ) {
					return left.CompareTo( right );
				}

				// A mixed token that starts with a non-digit falls back to text ordering. For
				// example, "a1" against "5" compares as strings.
				if ( ( !leftNumeric && !char.IsDigit( left[0] ) ) ||
				     ( !rightNumeric && !char.IsDigit( right[0] ) ) ) {
					return left.CompareTo( right );
				}

				// Otherwise a pure number sorts before a mixed token that starts with a digit, so
				// "5" < "5a".
				if ( !leftNumeric ) {
					return 1;
				}

				if ( !rightNumeric ) {
					return -1;
				}
			}

			// Both tokens are now all digits. BigInteger avoids overflow on long runs, and "10" vs
			// "9" gives 1 where string order would give -1. A token TryParse rejects stays zero.
			BigInteger leftNumber = new BigInteger( 0 );
			BigInteger.TryParse( left, out leftNumber );
			BigInteger rightNumber = new BigInteger( 0 );
			BigInteger.TryParse( right, out rightNumber );
			return leftNumber.CompareTo( rightNumber );
		}

		public static string? ReplaceDigitSeparators( string? text ) {
			if ( text == null ) {
				return null;
			}

			if ( numberSeparatorFlags == null ) {
				InitNumberSeparators();
			}

			char[] chars = text.ToCharArray();
			// For each character after a digit, a separator is replaced with a space when it is
			// followed by a digit, a space, or the end of the text. If c is in NumberSeparators,
			// "12c34" becomes "12 34". The i++ skips the character after a replaced separator.
			for ( int length = chars.Length, i = 1; i < length; i++ ) {
				if ( char.IsDigit( chars[i - 1] ) ) {
					// When i is the last index, the short-circuit keeps chars[i + 1] from being
					// read.
					if ( ( i == length - 1 || char.IsDigit( chars[i + 1] ) || chars[i + 1] == ' ' ) &&
					     numberSeparatorFlags[chars[i]] ) {
						chars[i] = ' ';
						i++;
					}
				}
			}

			return new string( chars );
		}

		private static string? SplitTrailingDigits( string? text ) {
			if ( text == null ) {
				return null;
			}

			bool inDigits = false;
			List<int>? breaks = null;
			for ( int i = 0; i < text.Length; i++ ) {
				bool wasDigits = inDigits;
				// A word starts at index 0 or right after a space. inDigits stays true only while
				// that word's characters are digits.
				if ( i == 0 || text[i - 1] == ' ' ) {
					inDigits = true;
				}

				inDigits &= char.IsDigit( text[i] );
				// Records each position where a word's leading digits give way to a non-space
				// character. For "12abc 7x", breaks are recorded at 2 and 7.
				if ( wasDigits && !inDigits && text[i] != ' ' ) {
					if ( breaks == null ) {
						breaks = new List<int>();
					}

					breaks.Add( i );
				}
			}

			if ( breaks == null ) {
				return text;
			}

			// Each break inserts " _" before it, so "12abc 7x" becomes "12 _abc 7 _x". After
			// splitting on spaces, the number is its own token and the rest is prefixed with "_".
			char[] result = new char[text.Length + ( breaks.Count * 2 )];
			int position = 0;
			for ( int i = 0; i < text.Length; i++ ) {
				if ( breaks.Contains( i ) ) {
					result[position] = ' ';
					result[position + 1] = '_';
					position += 2;
				}

				result[position] = text[i];
				position++;
			}

			return new string( result );
		}

		public static string? TruncateMiddle( this string? text,
			int maxLength ) {
			if ( text == null ||
			     text.Length <= maxLength ) {
				return text;
			}

			// Keeps maxLength/2 - 1 characters at each end with a fixed string between them. With
			// maxLength 20 and a 30-character text, 9 + middle + 9 remain. maxLength must be at
			// least 2, or Remove gets a negative index and throws.
			return text.Remove( ( maxLength / 2 ) - 1 ) +
			       Decode( "¤¿¶", "é\u00914Ú^\u0097È¾äQ´" ) + text.Substring(
				       text.Length - ( ( maxLength / 2 ) - 1 ) );
		}

		private static void InitNumberSeparators() {
			// One flag per possible char value (65536 entries), so lookups never go out of range.
			numberSeparatorFlags = new bool[char.MaxValue + 1];
			for ( int i = 0; i < NumberSeparators.Length; i++ ) {
				numberSeparatorFlags[NumberSeparators[i]] = true;
			}
		}

		public static string? FoldCharacters( string? text ) {
			if ( text == null ) {
				return null;
			}

			if ( foldMap == null ) {
				InitFoldMap();
			}

			char[] chars = text.ToCharArray();
			for ( int i = 0; i < chars.Length; i++ ) {
				// Each UTF-16 unit is mapped on its own, so surrogate pairs map unit by unit and
				// the length never changes.
				chars[i] = foldMap[chars[i]];
			}

			return new string( chars );
		}

		private static void InitFoldMap() {
			foldMap = new char[char.MaxValue + 1];
			for ( int i = 0; i < foldMap.Length; i++ ) {
				foldMap[i] = (char)i;
			}

			for ( int i = 0; i < foldMap.Length; i++ ) {
				// string.ToLower uses the current culture, so the table reflects whatever culture
				// is active on the first FoldCharacters call.
				foldMap[i] = ToLowerChar( (char)i );
			}

			// CharacterReplacements is read as (source, target) pairs and needs an even length.
			// The pairs override the lowercase mapping.
			for ( int i = 0; i < CharacterReplacements.Length; i += 2 ) {
				foldMap[CharacterReplacements[i]] = CharacterReplacements[i + 1];
			}

			// The uppercase form of each source maps to the same target, so case variants fold
			// alike.
			for ( int i = 0; i < CharacterReplacements.Length; i += 2 ) {
				foldMap[ToUpperChar( CharacterReplacements[i] )] =
					CharacterReplacements[i + 1];
			}
		}

		public static string TruncateAtInvalidCharacter( string text ) {
			int index = FindInvalidCharacter( text );
			if ( index != -1 ) {
				return text.Substring( 0, index );
			}

			return text;
		}

		private static int FindInvalidCharacter( string text ) {
			for ( int i = 0; i < text.Length; i++ ) {
				int code = text[i];
				// Code units below 0xD800 (55296) are always accepted.
				if ( code < 55296 ) {
					continue;
				}

				if ( code >= 55296 && code <= 56319 ) {
					i++;
					if ( i == text.Length ) {
						return i - 1;
					}

					int low = text[i];
					if ( low < 56320 || low > 57343 ) {
						return i - 1;
					}

					// Combines the pair into a code point in 0x10000–0x10FFFF.
					code = ( ( code - 55296 ) * 1024 ) + ( low - 56320 ) + 65536;
					if ( code > 1114111 ) {
						return i;
					}

					// Masking with 0xFFFE catches code points ending in FFFE or FFFF, which are
					// Unicode noncharacters in every plane.
					if ( ( code & 65534 ) == 65534 ) {
						return i;
					}

					continue;
				}

				// A low surrogate with no high surrogate before it is invalid where it stands.
				if ( code >= 56320 && code <= 57343 ) {
					return i;
				}

				// U+FDD0–U+FDEF is the noncharacter block.
				if ( code >= 64976 && code <= 65007 ) {
					return i;
				}

				if ( ( code & 65534 ) == 65534 ) {
					return i;
				}
			}

			return -1;
		}

		private static char ToLowerChar( char value ) {
			return new string( new char[] { value } ).ToLower()[0];
		}

		private static char ToUpperChar( char value ) {
			return new string( new char[] { value } ).ToUpper()[0];
		}

		public static int GetEditDistance( string source,
			string target ) {
			int sourceLength = source.Length;
			int targetLength = target.Length;
			// Classic Levenshtein table: distances[i, j] is the cost of turning the first i source
			// characters into the first j target characters.
			int[,] distances = new int[sourceLength + 1, targetLength + 1];
			if ( sourceLength == 0 ) {
				return targetLength;
			}

			if ( targetLength == 0 ) {
				return sourceLength;
			}

			int row = 0;
			while ( row <= sourceLength ) {
				// Post-increment stores row and then advances it, filling column 0 with
				// 0..sourceLength.
				distances[row, 0] = row++;
			}

			int column = 0;
			while ( column <= targetLength ) {
				distances[0, column] = column++;
			}

			for ( int i = 1; i <= sourceLength; i++ ) {
				for ( int j = 1; j <= targetLength; j++ ) {
					int cost = !( target[j - 1] == source[i - 1] ) ? 1 : 0;
					// The minimum of deletion, insertion and substitution (free when the
					// characters match). "kitten" to "sitting" yields 3.
					distances[i, j] = Math.Min( Math.Min( distances[i - 1, j] + 1, distances[i, j - 1] + 1 ),
						distances[i - 1, (j - 1)] + cost );
				}
			}

			return distances[sourceLength, targetLength];
		}

		public static string? StripLeadingMarker( string? text ) {
			if ( text == null ) {
				return null;
			}

			// Text not opening with "(", or shorter than 4, goes through StripNumberPrefix with
			// removeNumber set, dropping a ".12 " style prefix entirely.
			if ( text.Length < 4 || text[0] != '(' ) {
				return StripNumberPrefix( text, true );
			}

			string inner = text.Substring( 1 );
			int closeIndex = inner.IndexOf( ')' );
			// The first ")" must exist and must not be the last character. "(abc)" is returned
			// unchanged, while "(a)bc" becomes "abc".
			if ( closeIndex <= -1 || closeIndex >= ( inner.Length - 1 ) ) {
				return text;
			}

			inner = inner.Substring( 0, closeIndex ) + inner.Substring( closeIndex + 1 );
			return inner;
		}

		public static bool HasNumberPrefix( string text ) {
			// Needs at least four characters, a leading '.', and a digit right after it.
			if ( text.Length < 4 ) {
				return false;
			}

			if ( text[0] != '.' ) {
				return false;
			}

			if ( !char.IsDigit( text[1] ) ) {
				return false;
			}

			return true;
		}

		private static string StripNumberPrefix(string text,
			bool removeNumber = false ) {
			if ( text.Length < 4 ) {
				return text;
			}

			if ( text[0] != '.' ) {
				return text;
			}

			if ( !char.IsDigit( text[1] ) ) {
				return text;
			}

			int index = 2;
			index = 2;
			// Skips digits and dots after the first digit. The loop stops before the last
			// character, so a separating space at the very end does not count.
			for ( ; index < ( text.Length - 1 ); index++ ) {
				char ch = text[index];
				if ( !char.IsDigit( ch ) && ch != '.' ) {
					break;
				}
			}

			if ( index >= ( text.Length - 1 ) ) {
				return text;
			}

			// The number must end in a space. ".12 Title" passes, but ".12x Title" is returned
			// unchanged.
			if ( text[index] != ' ' ) {
				return text;
			}

			// With removeNumber, ".12 Title" becomes "Title"; without it, only the dot is dropped,
			// giving "12 Title".
			if ( removeNumber ) {
				return text.Substring( index + 1 ).Trim();
			}

			return text.Substring( 1 );
		}

		public static int CompareNatural( string? left,
			string? right ) {
			// A null on either side reports equality rather than ordering nulls.
			if ( left == null || right == null ) {
				return 0;
			}

			int result = 0;
			// Strings with a ".digit" prefix sort before strings without one.
			if ( HasNumberPrefix( left ) &&
			     !HasNumberPrefix( right ) ) {
				return -1;
			}

			if ( !HasNumberPrefix( left ) &&
			     HasNumberPrefix( right ) ) {
				return 1;
			}

			left = StripNumberPrefix( left );
			right = StripNumberPrefix( right );
			string? leftSeparated = ReplaceDigitSeparators( left );
			string? rightText = ReplaceDigitSeparators( right );
			string? leftText = SplitTrailingDigits(leftSeparated);
			rightText = SplitTrailingDigits(rightText);
			string[] leftParts = leftText!.Split( new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries );
			string[] rightParts = rightText!.Split( new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries );
			// Token-by-token comparison, so "file 9" < "file 10" because 9 < 10 numerically.
			for ( int i = 0; i < leftParts.Length && i < rightParts.Length; i++ ) {
				result = CompareToken( leftParts[i], rightParts[i] );
				if ( result != 0 ) {
					return result;
				}
			}

			// When all shared tokens tie, for example "a 01" against "a 1", or one side has extra
			// tokens, the prefix-stripped strings are compared with the current culture.
			return left.CompareTo( right );
		}

		/// <summary>
		/// True when any id equals Guid.Empty; an empty argument list gives false.
		/// </summary>
		public static bool AnyEmpty( params Guid[] ids ) {
			foreach ( Guid id in ids ) {
				if ( id == default(Guid) ) {
					return true;
				}
			}

			return false;
		}

		public static void CopyDirectory( string? sourcePath, string? destinationPath,
			bool recursive, bool overwrite ) {
			var sourceDirectory = new DirectoryInfo( sourcePath! );
			if ( !sourceDirectory.Exists ) {
				throw new DirectoryNotFoundException(
					Decode( "", "I\u0080ª6?z" ) + sourcePath );
			}

			// Subdirectories are listed before the destination is created, so a destination inside
			// the source is not copied into itself at this level.
			DirectoryInfo[] subDirectories = sourceDirectory.GetDirectories();
			if ( !Directory.Exists( destinationPath! ) ) {
				Directory.CreateDirectory( destinationPath! );
			}

			FileInfo[] files = sourceDirectory.GetFiles();
			foreach ( FileInfo file in files ) {
				string targetPath = Path.Combine( destinationPath!, file.Name );
				// With overwrite false, an existing target file makes CopyTo throw IOException.
				file.CopyTo( targetPath, overwrite );
			}

			if ( !recursive ) {
				return;
			}

			foreach ( DirectoryInfo subDirectory in subDirectories ) {
				string targetSubPath = Path.Combine( destinationPath!, subDirectory.Name );
				// Recursion passes the same flags down, so the whole tree follows one overwrite
				// policy.
				CopyDirectory( subDirectory.FullName, targetSubPath, recursive, overwrite );
			}
		}

		public static long GetDirectorySize( string? path, bool recursive ) {
			string[] files = Directory.GetFiles( path!,
				Decode( "", "jL\u0010a½" ), recursive ? ( SearchOption.AllDirectories ) : ( SearchOption.TopDirectoryOnly ) );
			long total = 0L;
			foreach ( string file in files ) {
				var info = new FileInfo( file );
				total += info.Length;
			}

			return total;
		}

		public static string ExtractSiteName( string text ) {
			if ( text.StartsWith( Decode( "", "¨\u0083½dwIþZ" ) ) ) {
				int index = text.ToLower().IndexOf( Decode( "\u0090ª¢¶", "" ) );
				int start;
				if ( index != -1 ) {
					// Takes the segment between the preceding backslash and the match. With no
					// backslash, start is -1 and the segment begins at index 0. The result is
					// URL-decoded.
					start = text.LastIndexOf( '\\', index );
					return WebUtility.UrlDecode( text.Substring( start + 1, index - start - 1 ) );
				}

				int slash = text.LastIndexOf( '\\' );
				return WebUtility.UrlDecode( text.Substring( slash + 1 ) );
			}

			if ( text.StartsWith( Decode( "kl}wVF\n", "\u008CU[ÈÓ\u0091ñ°!\u0082\n3®" ) ) ) {
				// Decode keeps length, so this prefix is seven characters and Substring(7) drops
				// exactly it.
				return text.Substring( 7 );
			}

			int position = text.IndexOf( Decode( "Â/(", "5bà\u0080ùfH" ) );
			if ( position >= 0 ) {
				// Drops everything up to and including a three-character marker, then cuts at the
				// first occurrence of a second marker.
				text = text.Substring( position + 3 );
			}

			position = text.IndexOf( Decode( "«", "ñìè¼ÄYá\u0090" ) );
			if ( position > 0 ) {
				text = text.Substring( 0, position );
			}

			char[] separators = { '.' };
			string[] parts = text.Split( separators );
			if ( parts != null && parts.Length != 0 ) {
				if ( parts.Length <= 2 ) {
					return parts[0];
				}

				return parts[1];
			}

			return text;
		}

		public static string MakeSafeFileName( string name, bool strict = false, bool limitLength = true ) {
			string result = ReplaceInvalidCharacters( strict ? StrictInvalidFileNameChars : InvalidFileNameChars, name );
			if ( limitLength && result.Length > 255 ) {
				// Caps the result at 255 characters.
				result = result.Substring( 0, 255 );
			}

			return result;
		}

		public static string SanitizePath( string path ) {
			string result = ReplaceInvalidCharacters( InvalidPathChars, path );
			if ( result.Length > 2 ) {
				// The first two characters are excluded from the single-character replacement.
				result = result.Remove( 2 ) + result.Substring( 2 ).Replace( Decode( "Ù", "t4[ßÞZ" ), Decode( "$", "" ) );
			}

			return result;
		}

		public static int CountDifferences( string? first, string? second ) {
			// Counts positions where the characters differ. Null input or unequal lengths give -1,
			// and "abc" vs "abd" gives 1.
			if ( first == null || second == null || first.Length != second.Length ) {
				return -1;
			}

			int count = 0;
			for ( int i = 0; i < first.Length; i++ ) {
				if ( first[i] != second[i] ) {
					count++;
				}
			}

			return count;
		}

		public static string GetBaseDomain( string host ) {
			string[] parts = host.Split( '.', StringSplitOptions.None );
			if ( parts.Length >= 2 ) {
				// Joins the last two labels with a fixed format. A trailing dot yields an empty
				// last label, so "a.b." formats "b" and "".
				return string.Format( Decode( "x:l6d\u0017P", "" ), parts[parts.Length - 2], parts[parts.Length - 1] );
			}

			return host;
		}

		public static string GetHost( string? url ) {
			if ( url == null ||
			     url.StartsWith( Decode( "ÈÜÐ¦ð", "" ), StringComparison.OrdinalIgnoreCase ) ||
			     url.StartsWith( Decode( "", "¯+\u0015Ü.@wþÃÜ" ), StringComparison.OrdinalIgnoreCase ) ||
			     url.StartsWith( Decode( "4\u000C\u000C\u001E\u0018\nà¶", ",:\u001D×Ôõñ" ), StringComparison.OrdinalIgnoreCase ) ) {
				return "";
			}

			string host = "";
			// Lowercases first. A string that is not a valid absolute URI leaves uri null, and the
			// method returns "".
			Uri.TryCreate( url.ToLower(), UriKind.Absolute, out Uri? uri );
			if ( uri != null ) {
				host = uri.Host;
			}

			return host;
		}

		public static bool MatchesAddressPattern( string? text ) {
			if ( string.IsNullOrEmpty( text ) ) {
				return false;
			}

			return AddressPattern.IsMatch( text );
		}

		public static string EncodeUrl( string text ) {
			var stringBuilder = new StringBuilder();
			// Walks runes, so a supplementary character is encoded as one UTF-8 sequence rather
			// than two separate surrogates. Characters listed in UrlSafeCharacters are copied as
			// they are; everything else goes through WebUtility.UrlEncode, which turns a space
			// into '+'.
			foreach ( Rune ch in text.EnumerateRunes() ) {
				if ( ch.IsBmp && UrlSafeCharacters.IndexOf( (char)ch.Value ) != -1 ) {
					stringBuilder.Append( (char)ch.Value );
				}
				else {
					stringBuilder.Append( WebUtility.UrlEncode( ch.ToString() ) );
				}
			}

			return stringBuilder.ToString();
		}

		public static bool IsUrl( string? text, bool strict = false ) {
			if ( text == null ) {
				return false;
			}

			text = text.ToLower();
			if ( text.StartsWith( Decode( "êïüð×Å\u008B", "K¥f0/\nýÕÛ×Í" ) ) ) {
				// A seven-character prefix decides the result alone: the remainder must match
				// AddressPattern.
				if ( MatchesAddressPattern( text.Substring( 7 ) ) ) {
					return true;
				}

				return false;
			}

			string[] prefixes = KnownUrlPrefixes;
			foreach ( string prefix in prefixes ) {
				if ( text.StartsWith( prefix ) ) {
					return true;
				}
			}

			if ( strict ) {
				if ( text.StartsWith( Decode( "", "" ) ) ||
				     text.StartsWith( Decode( "ÏÚÁÌ°ðþ÷", "p3Þ%ÁL÷ZEçØ6" ) ) ) {
					// In strict mode, two prefixes defer to Uri.IsWellFormedUriString.
					return Uri.IsWellFormedUriString( text, UriKind.Absolute );
				}
			}

			int separatorIndex = text.IndexOf( Decode( "Á,%", "" ) );
			if ( separatorIndex == -1 ) {
				return false;
			}

			// The scheme before the three-character separator may hold only a–z, 0–9 and '-'. An
			// empty scheme passes this loop.
			char[] schemeChars = text.Substring( 0, separatorIndex ).ToCharArray();
			foreach ( char ch in schemeChars ) {
				if ( ch >= 'a' && ch <= 'z' || ch >= '0' && ch <= '9' || ch == '-' ) {
					continue;
				}

				return false;
			}

			if ( strict ) {
				// Strict mode allows only characters from UrlSafeCharacters or
				// UrlReservedCharacters after the separator. The lenient mode below rejects only
				// white space.
				char[] restChars = text.Substring( separatorIndex + 3 ).ToCharArray();
				foreach ( char ch in restChars ) {
					if ( UrlSafeCharacters.IndexOf( ch ) == -1 &&
					     UrlReservedCharacters.IndexOf( ch ) == -1 ) {
						return false;
					}
				}
			}
			else
			{
				char[] restChars = text.Substring( separatorIndex + 3 ).ToCharArray();
				foreach ( char ch in restChars ) {
					if ( char.IsWhiteSpace( ch ) ) {
						return false;
					}
				}
			}

			return true;
		}

		public static bool IsWebAddress( string text ) {
			string lower = text.ToLower();
			return lower.StartsWith( Decode( "¿ª\u0091\u009CÉÕ-", "ê§®\u0096D\u007F_«¯-i-cy" ) ) ||
			       lower.StartsWith( Decode( "R5<?%gKD", "3QlIåù\u0084" ) );
		}

		public static string CombineUrl( string baseUrl, string relativeUrl ) {
			// A two-character prefix is replaced with the base's scheme and a three-character
			// separator. The rest of the base URL is ignored.
			if ( relativeUrl.StartsWith( Decode( "\u0006\u001F", "" ) ) ) {
				relativeUrl = relativeUrl.Substring( 2 );
				var baseUri = new Uri( baseUrl );
				baseUrl = baseUri.Scheme + Decode( "\u0087ëä", "~ìîc¥¿âðXÒÆ" );
				return baseUrl + relativeUrl;
			}

			if ( relativeUrl.StartsWith( Decode( "ç", "\u001F\u000E¸â$¤" ) ) ) {
				// For a one-character prefix, the base's scheme and host are kept, with a
				// non-default port appended after a separator. new Uri throws UriFormatException
				// for a relative base.
				relativeUrl = relativeUrl.Substring( 1 );
				var baseUri = new Uri( baseUrl );
				string authority = baseUri.Host;
				if ( !baseUri.IsDefaultPort ) {
					authority = authority + Decode( "\u0017", "" ) + baseUri.Port.ToString();
				}

				baseUrl = baseUri.Scheme + Decode( "NT\u00AD", "\u0015ç¦ÐdÜ»Ü" ) + authority +
				          Decode( "P", "CøÛgH\u0005è\u001Ea" );
				return baseUrl + relativeUrl;
			}

			// Otherwise a one-character separator is added to the base when it lacks one, and the
			// relative part is appended as is.
			if ( !baseUrl.EndsWith( Decode( "Î", "\u001DÃVª7Ùv\u0002" ) ) ) {
				baseUrl += Decode( "3", "" );
			}

			return baseUrl + relativeUrl;
		}

		public static string? RemoveMarker( string? text ) {
			// An empty string also yields null, not "".
			if ( string.IsNullOrEmpty( text ) ) {
				return null;
			}

			return text.Replace( Decode( "\u0090", "" ), "" );
		}

		public static string FormatUtcTimestamp( DateTime value ) {
			// Local and Unspecified kinds both throw, so callers must convert to UTC first.
			if ( value.Kind != DateTimeKind.Utc ) {
				throw new Exception( Decode( "l&8\"1,\u0012\u0008\u0010[ÆèäòÊÌÁÖ\u009A·©££¸\u0097Ë\u0081\u0091n}cr=FN\u0012P.g\u001B\u0001\u001F", "\u0098\u00A0 âË¡R0" ) );
			}

			return value.ToString( Decode( "åÚÓÈ\u0095ò\u008Bà°¿¶¡¸Í\u0093k7ghi", "¢\u000FF¤Á" ) );
		}

		/// <summary>
		/// 1970-01-01T00:00:00 with Kind set to Utc.
		/// </summary>
		public static readonly DateTime UnixEpoch
			= DateTimeOffset.FromUnixTimeSeconds( 0L ).UtcDateTime;

		private static string ReplaceInvalidCharacters( string invalidCharacters,
			string? value ) {
			var stringBuilder = new StringBuilder( value );
			for ( int i = 0; i < stringBuilder.Length; i++ ) {
				char ch = stringBuilder[i];
				// Listed characters and control characters below U+0020 become '_'. The length
				// never changes here.
				if ( invalidCharacters.IndexOf( ch ) != -1 || ch < ' ' ) {
					stringBuilder[i] = '_';
				}
			}

			string result = stringBuilder.ToString();
			string[] reservedNames = ReservedNames;
			foreach ( string reserved in reservedNames ) {
				// Matching is on the uppercased whole name against ReservedNames. A match gets one
				// character appended and returns early, skipping the trailing-character trim.
				if ( result.ToUpper().Equals( reserved ) ) {
					return result + Decode( "ì", "À\u0093^\u0001KD¨²acy" );
				}
			}

			// Only one trailing occurrence is removed.
			if ( result.EndsWith( Decode( "Ð", "n«ou\u0093|À7)ÚØÅÛÑ<" ) ) ) {
				result = result.Substring( 0, result.Length - 1 );
			}

			return result;
		}

		public static string? NormalizeSeparators( string? path ) {
			if ( path == null ) {
				return null;
			}

			// Converts to the separator of the platform the code runs on.
			if ( Path.DirectorySeparatorChar == '\\' ) {
				return path.Replace( '/', '\\' );
			}

			return path.Replace( '\\', '/' );
		}

		/// <summary>
		/// Compared against by ResolveLanguage to request the current culture's language.
		/// </summary>
		public static readonly string DefaultLanguageToken = Decode("\u000B$,0K\t\u0011\u000Fçêäòú", "\u0081\u0085\u000B8Ó)");

		private static readonly string[] ReservedNames = new string[]
		{
			Decode("^ke", ""), Decode("ÐÕÀ", "ÌÔ|bÃÝ°º\u0095\u0088a"),
			Decode("$9+", "%Íí\u00840aÍµ"), Decode("\u0092¶¦", "ªè) ä\u001D\u000E:7"),
			Decode("\u001E+&C", "¹T\u000EA^l¬®\u001DÉ"), Decode("íúññ", "XÑ¬×>"),
			Decode("àåü\u008B", "Ê\u009A¥\u0098e"), Decode("$!8H", "n9\\cp\u0006¹c"),
			Decode("Øíä\u0085", ""), Decode("ñö\u008Dñ", "Ø#cS;é³\u001DM="),
			Decode("©¾µ7", ""), Decode("EBY#", "\u0003\u001EÛ\t~åÅ"),
			Decode("qv\r~", "\u00A0>àr\r"), Decode("ö\u0091\u009Cþ", "8óW7e\u0092!"),
			Decode("|gjw", "?oz\u0007VVÝ¤"), Decode("\u0019\u000C7Y", "l\u0081úl³k\u0088"),
			Decode("ó\u0096\u0099à", "\u0090&\u0003\u0006¯c\u00A0\u001B!^v¢Ú"),
			Decode("ÉÜÇ¯", "\u0080u½Ñ_¯\u00933ö"), Decode("¢¥¨2", ""),
			Decode("\u000C\u0017\u001Ab", "ÈQt±øFÕ\u0003ú"),
			Decode(")<'B", "l´¢¡\u009CaÝ|"), Decode("ÚÍð\u0092", ".\u0004;)°)"),
			Decode("\u009D©£°±&", "¾+2ÂÑ·\u009BØ\u0010")
		};

		private static readonly Regex AddressPattern = new Regex(Decode("zpmxm\u001D/x&SGHU#\u00ADÑ³Æ\u0089\u0081ì\u0099å\u009A\u008Dþ\u0080\u0080Å\u0095ÆÐ<!N1\u0008\u0002om|i\u00113t\u001AWCLQÞ¡¹Ä±ýì\u0099á£äªçóÜÁ®Ñ+#8K0~m\u001E` e5\u000B&VG\u000FP¤", ""));

		private static readonly string RandomAlphabet = Decode("ÔÞ\u00A0®´¾¸\u008E\u0084\u009E\u0090og\u007FwoW_GO7?'/'\u001F-19ÅÍÉÑÕíáùõ\u008D\u0089\u0081\u0085\u008D±¹¥\u00ADVPVLF\u0012\u0018\u0002\u000C\npzlbR", "");

		public static readonly char[] WordSeparators = new char[]
		{
			' ', '\r', '\n', '`', '‘', '’', '“', '”', '.', '_', '/', '\\', '=', '+', '&', '#', '^', '*', '?', '(',
			')', '~', '|', '[', ']', '{', '}', ';', ':', '<', '>', ',', '!', '@', '$', '%', '"', '\''
		};

		/// <summary>
		/// Compared with lowercased text in IsUrl, so an entry only matches if it is itself
		/// lowercase.
		/// </summary>
		private static readonly string[] KnownUrlPrefixes = new string[3] {
			Decode("", ""), Decode("\\FR0\"4 Z\u0006\u0002\u0017\tî°", ""),
			Decode("®¦ª¸²\u0090\u008EÈ", "\u008C1 ãÎK")
		};

		/// <summary>
		/// Every match is deleted from type and method names by CleanTypeName.
		/// </summary>
		private static readonly Regex TypeNameCleanup = new Regex( Decode( "â\u0098¯ùý", "" ),
			RegexOptions.Compiled );

		private static readonly string[] OtherPrefixes = new string[3]
		{
			Decode("E\u0016\nßôúúîÆ", "M\r³]?ô¾\u0085\u0099·ÄGø\t>¯"), Decode("", ""),
			Decode("\u007FGZ[CQ5b:4\u0008", ":£ìPn\u009E·A¿")
		};

		private static readonly WelreLio.Sys.Logging.ILogger
			Logger =
				WelreLio.Sys.Logging.LoggerFactory
					.GetLogger( Decode( "", "" ) );

		private static readonly string SpecialCharacters = Decode( "d¬/°>¾ě\u008Cċ\u0094", "êCò\u009BÐdöhÓ" );

		/// <summary>
		/// Concatenated (source, target) character pairs consumed by InitFoldMap. It must keep an
		/// even length.
		/// </summary>
		private static readonly string CharacterReplacements =
			Decode("þDÍRØ «.²<\u0083\u0008\u009A\u001CiâdðwÆFØUÖ(¤;²", "")
			+ Decode("WÊDÒ1¥\"·+\u0089\u0018\u009B\rlódâjÝXÈN¿0®5¡\u001C", "ÈM!p\u008D\u000B>\u008C")
			+ Decode("ŻàƋîƓüƣÈƻÚǋ¤ǃ¶Ǔ\u0087ǻ\u0095ǫeĒkĂyĺOĪ]Ģ!Œ3ź\u0005Ŋ\u0017Œ\u0016Ƣä", "vÏ0\u0004\u0002,~»7â>ç\u0092½")
			+ Decode("Ă[Ē)Ū'ź5Œ\u0003ł\u0011ŊìƺÿƣÉƓÜƋÒǻ\u00A0Ɠ¶ƣ\u0084ƫ\u0098ƻkń}œOţAŻR", "\u008DdXà´èK\u009E\\;")
			+ Decode("Ĝ5İ\u0007ļ\u0019ĨöǜàǀÒǼÝǨÏƜ¹ư«Ƽ\u0092ƈ\u0080ƜwţdųjŋXŅNı<ĥ ĩ\u001CĔ\nĀû", "Ê*Z\u0004Ø*m'lÙj")
			+ Decode("Ǉ¸ƷªŅ¸ń\u0083Ń\u008Fǌhǀ~ǌJǸFǬ4Ɛ:ƌ(Ƹ\u001EƉ\u0018˙õ̢ô̱ǢÙ̗Ö̊¢̙¢Ͳ\u0080", "£|\t\u0092ÓÆ");

		public static string ConvertDateFormat( string format )
		{
			// Each call swaps a single character for a two-character sequence. IsValidDateFormat
			// tests the converted format.
			format = format.Replace(Decode("µ", "Û\u008F;ó,6p@û\u009Cä"), Decode("3Y", ""));
			format = format.Replace(Decode("±", "Iý\u0090³¸»"), Decode("©Æ", ""));
			return format;
		}

		/// <summary>
		/// One shared comparer instance; it holds no state, so reuse across sorts is fine.
		/// </summary>
		public static readonly Utility.NaturalStringComparer NaturalComparer =
			new Utility.NaturalStringComparer();

		public class NaturalStringComparer : IComparer<string> {
			public int Compare( string? left, string? right ) =>
				Utility.CompareNatural( left, right );
		}

		/// <summary>
		/// Selects the branch CompareToken uses. With false, mixed tokens starting with a non-digit
		/// sort as text.
		/// </summary>
		private static readonly bool StrictNumericCompare = false;

		public static string GenerateRandomString( int length ) {
			var stringBuilder = new StringBuilder();
			using RNGCryptoServiceProvider rNGCryptoServiceProvider = new RNGCryptoServiceProvider();
			byte[] buffer = new byte[4];
			// Four random bytes per character become a uint, reduced modulo the alphabet length to
			// pick an index. A length of zero or less returns "".
			while ( length-- > 0 ) {
				rNGCryptoServiceProvider.GetBytes( buffer );
				uint value = BitConverter.ToUInt32( buffer, 0 );
				stringBuilder.Append( RandomAlphabet[(int)( value % (uint)RandomAlphabet.Length )] );
			}

			return stringBuilder.ToString();
		}

		public static string ComputeHash( string text ) {
			var md5CryptoServiceProvider = MD5.Create();
			byte[] bytes = Encoding.UTF8.GetBytes( text );
			byte[] value = md5CryptoServiceProvider.ComputeHash( bytes );
			// MD5 over the UTF-8 bytes; the 16-byte digest is always a 24-character Base64 string.
			return Convert.ToBase64String( value );
		}

		public static int ParseHex( string text ) {
			int result = -1;
			// No "0x" prefix is accepted. Hex input is read as the bit pattern of an int, so
			// "FFFFFFFF" parses to -1, the same value returned on failure.
			if( !int.TryParse( text, NumberStyles.HexNumber,
				CultureInfo.InvariantCulture, out result ) ) return -1;
			return result;
		}

		public static bool IsEmojiVariationSelector( char value ) {
			try {
				// 65039 is U+FE0F, the emoji presentation selector. A lone surrogate makes
				// ConvertToUtf32 throw, which returns false.
				if ( char.ConvertToUtf32( value.ToString(), 0 ) == 65039 ) {
					return true;
				}
			}
			catch ( ArgumentException ) {
				return false;
			}

			return false;
		}

		public static bool IsTextVariationSelector( char value ) {
			try {
				// 65038 is U+FE0E, the text presentation selector.
				if ( char.ConvertToUtf32( value.ToString(), 0 ) == 65038 ) {
					return true;
				}
			}
			catch ( ArgumentException ) {
				return false;
			}

			return false;
		}

		public static bool IsVariationSelector( char value ) {
			try {
				int code = char.ConvertToUtf32( value.ToString(), 0 );
				// U+FE00–U+FE0F is the variation selector block.
				if ( code >= 65024 && code <= 65039 ) {
					return true;
				}
			}
			catch ( ArgumentException ) {
				return false;
			}

			return false;
		}

		public static long GetEmojiCode( string text ) {
			text = text.Trim();
			// A single BMP character returns its code. A lone surrogate throws inside
			// ConvertToUtf32 and returns -1.
			if ( text.Length == 1 ) {
				try {
					return char.ConvertToUtf32( text, 0 );
				}
				catch ( ArgumentException ) {
					return -1L;
				}
			}

			if ( text.Length == 2 ) {
				// A surrogate pair returns its combined code point, or -1 if the pair is
				// malformed.
				if ( char.IsSurrogate( text[0] ) &&
				     char.IsSurrogate( text[1] ) ) {
					try {
						return char.ConvertToUtf32( text, 0 );
					}
					catch ( ArgumentException ) {
						return -1L;
					}
				}

				string first = text.Substring( 0, 1 );
				char selector = text[1];
				// A character followed by a variation selector returns the base character's code,
				// so U+2764 U+FE0F gives 0x2764.
				if ( IsVariationSelector( selector ) ) {
					return GetEmojiCode( first );
				}

				if ( GetEmojiCode( first ) >= 0L ) {
					return -1L;
				}
			}

			// Two surrogate pairs, such as a flag made of two regional indicators, pack into one
			// long. U+1F1FA U+1F1F8 becomes (0x1F1FA << 32) + 0x1F1F8. Every other length returns
			// -1.
			if ( text.Length == 4 && char.IsSurrogate( text[0] ) &&
			     char.IsSurrogate( text[1] ) && char.IsSurrogate( text[2] ) &&
			     char.IsSurrogate( text[3] ) ) {
				long high = GetEmojiCode( text.Substring( 0, 2 ) );
				long low = GetEmojiCode( text.Substring( 2, 2 ) );
				if ( high >= 0 && low >= 0 ) {
					return ( high << 32 ) + low;
				}
			}

			return -1L;
		}

		public static bool IsValidDateFormat( string format ) {
			try {
				// Formats the current UTC time as a probe. Only FormatException is caught; other
				// exceptions propagate.
				DateTime.UtcNow.ToString(ConvertDateFormat(format));
				return true;
			}
			catch ( FormatException ) {
				return false;
			}
		}

		public static string GetUniquePath( string path ) {
			if ( !File.Exists( path ) && !Directory.Exists( path ) ) {
				return path;
			}

			string? directoryName = Path.GetDirectoryName( path );
			string fileNameWithoutExtension = Path.GetFileNameWithoutExtension( path );
			string extension = Path.GetExtension( path );
			string candidate;
			int counter = 1;
			do
			{
				// The counter is incremented before its first use, so the first candidate carries
				// 2. Path.GetDirectoryName returns null for a root path, which Path.Combine
				// rejects.
				counter++;
				string fileName = string.Format(Decode("i)]\u0007U\u0004A8x,", "²ÜV,ÙøZÛý["), fileNameWithoutExtension, counter, extension);
				candidate = Path.Combine(directoryName!, fileName);
			} while ( File.Exists( candidate ) || Directory.Exists( candidate ) );
			return candidate;
		}

		public static string GetCallerChain( int skipFrames = 3,
			int maxFrames = 7 ) {
			StackTrace stackTrace = new StackTrace();
			StackFrame[] frames = stackTrace.GetFrames();
			var stringBuilder = new StringBuilder();
			// Frame 0 is this method. Frames run from min(frames.Length - skipFrames, maxFrames)
			// down to skipFrames, so the oldest caller comes first. With 20 frames, skip 3 and max
			// 7, frames 7 through 3 give five entries.
			for ( int i = Math.Min( frames.Length - skipFrames, maxFrames );
			     i >= skipFrames;
			     i-- ) {
				stringBuilder.Append( CleanTypeName( frames[i]?.GetMethod()?.DeclaringType?.Name ) );
				stringBuilder.Append(Decode("·", "Ç\u0018oJÊD") + CleanTypeName(frames[i]?.GetMethod()!.Name) + Decode("¬¢", "rÐ[å1\u0086BýCæ®Ô\u0004"));
				// The separator is added between entries but not after the last one.
				if ( i > skipFrames ) {
					stringBuilder.Append(Decode("", "qc\u0004B÷m«"));
				}
			}

			return stringBuilder.ToString();
		}

		private static string? CleanTypeName( string? name ) {
			// Null and empty names pass through unchanged.
			if ( string.IsNullOrEmpty( name ) ) {
				return name;
			}

			return TypeNameCleanup.Replace( name, "" );
		}

		private static readonly string UrlSafeCharacters = Decode("\u0084\u008E\u0090\u009E¤®¨¾´OG_Wog\u007Fgo\u0017\u001F\u0007\u000F7?7/\u001DáéõýùÁÅÝÑ©¥½¹±\u0095\u009D\u0081\u0089v|f`f\\V\u0003\u000Bs{{ckSSKT®Øð¯³\u009C\u0089êåÿçéòüÊÀÚÜÒ=0", "")
		                                               + Decode("j", "\u0091¾³KTÅ");

		private static readonly string InvalidFileNameChars = Decode( "\u0010\u001Aw~d^W\u000CU", "T±¤\u0094\u0091]" );

		private static readonly string StrictInvalidFileNameChars = Decode( "u\n\u001D\u0001yr/x", "" );

		private static readonly string InvalidPathChars = Decode( "[GC¸ñ¶", "" );

		private static readonly string UrlReservedCharacters = Decode( "§xw1", "ç\u001A\u000CíÄ3Þ" );

		public static void RunAfterDelay( Func<Task>? action,
			int delayMilliseconds ) {
			Timer? timer = null;
			// The Timer is created without a due time. Change then schedules one firing after the
			// delay, and a period of -1 disables repeats.
			timer = new Timer( delegate
			{
				// The returned Task is not awaited; the timer is disposed as soon as the
				// invocation returns, even if the task is still running.
				action?.Invoke();
				timer?.Dispose();
			} );
			timer.Change( delayMilliseconds, -1 );
		}

		public static readonly string CharacterList =
			Decode("\u000F\u0014\u001EiU^DC¯¹¡§¯à\u009B\u0083\u008DìøúçêÕÙÇÉ,<;\"+\u0010\u0012\u0007\u000Cms\n`\u001AWYE>R³¿¡«\u0097ï\u0085\u0080\u0093ñõç\u009FÕ®ÚÅÐ04\"(\u0011\u0018\u0019\u000E\u0010rselVPXMQ·º¦¬©\u009E\u009B\u0081\u0096ôûçåèÔÚÊ×4L\"R(\u0016\u001Au\u0017w\u000C{fmTY6TÁÅ¹£ª\u0097\u009Aó\u0095þ÷\u008Eíê£Ø²ÚÆ0<P(\u0015\u0010\u0002\u001A\u0007q\rc\u001E\")][H´»§Ø\u0094\u009F\u0098\u0098ýóù\u0095îé×ØÙÍ0IRZ[\u0015\u001C\u0019\u000Ez\u000Cb\u0012k!Z^N¹Ë¹¡¥\u0096\u009E\u009Fÿñô\u0088\u0097\u0099¡¬ÜÉ16J\".\u0010\u0013\u001C\u000F\r\u0004\u000BboW[]NF½»¤¢åé\u0082÷þ\u0086ùã\u009BÕ¡ÃÍ¿4I'*\u0019b\u0003\0yt\u000B\u0013i", "");

		/// <summary>
		/// Each character here gets a true flag in numberSeparatorFlags.
		/// </summary>
		private static string NumberSeparators = Decode("ó·\u009Cóòê\u0086ãçüö\u009EÆ®ÖØ!U43\u0008\u000Eq\u001EG>6kzcXRyq\u008B", "¯aÑ°v.\\Ä^ô!ì %¸\n");

		public static int GetStableHashCode( string text ) {
			int hash1 = 5381;
			int hash2 = hash1;
			// Two interleaved djb2-style hashes: hash1 takes even-indexed characters and hash2
			// takes odd-indexed ones. A NUL character ends the input early. For "ab", hash1 =
			// (5381 * 33) ^ 'a' = 177573 ^ 97 = 177604, and hash2 = 177573 ^ 98 = 177607.
			for ( int i = 0;
			     i < text.Length && text[i] != 0;
			     i += 2 ) {
				hash1 = ( ( hash1 << 5 ) + hash1 ) ^ text[i];
				if ( i == text.Length - 1 || text[i + 1] == 0 ) {
					break;
				}

				hash2 = ( ( hash2 << 5 ) + hash2 ) ^ text[i + 1];
			}

			// Arithmetic wraps in the default unchecked context. Unlike string.GetHashCode on .NET
			// Core, the result does not change between processes.
			return hash1 + ( hash2 * 1566083941 );
		}
	}
}
