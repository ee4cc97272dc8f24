/*
 * Wraps one EHLLAPI-style entry point, supplied as a delegate, in one typed method per function.
 * Each method presets a function code, a byte buffer, a length and a return code, and passes them
 * by reference through CallEhllApi. It then reads the result from whichever slot carries it: the
 * length slot for cursor and field positions, the return-code slot for converted columns and
 * positions, or the buffer for screen text. The session name stored by Connect gives the first
 * byte of later session-scoped buffers; before that, the byte is a space. All text goes through
 * the one encoding chosen in the constructor, in both directions.
 */
using System;
using System.Text;

namespace UiPath.Terminal.Generic.EHLLApi
{
    public class EhllapiWrapper
  {
      private static readonly char SPACE = ' ';
      /// <summary>
      /// Request strings for the field searches. The letter selects the current (T) or next (N)
      /// field, and the trailing space fills the second byte in a single-byte encoding.
      /// </summary>
      private static readonly string CURRENT_FIELD = "T ";
      private static readonly string NEXT_FIELD = "N ";
      private static readonly string NEXT = "N";
      /// <summary>
      /// PREV and PROTECTED share the letter P. In FindFieldPosition they go into different bytes
      /// of the request, so the byte's position decides its meaning.
      /// </summary>
      private static readonly string PREV = "P";
      private static readonly string PROTECTED = "P";
      private static readonly string UNPROTECTED = "U";

      private const ushort FN_CONNECT = 1;
      private const ushort FN_DISCONNECT = 2;
      private const ushort FN_SEND_KEY = 3;
      private const ushort FN_WAIT = 4;
      private const ushort FN_COPY_PS = 5;
      private const ushort FN_QUERY_CURSOR = 7;
      private const ushort FN_COPY_PS_TO_STRING = 8;
      private const ushort FN_SET_SESSION_PARAMETERS = 9;
      private const ushort FN_PAUSE = 18;
      private const ushort FN_QUERY_SESSION_STATUS = 22;
      private const ushort FN_START_HOST_NOTIFICATION = 23;
      private const ushort FN_QUERY_HOST_UPDATE = 24;
      private const ushort FN_STOP_HOST_NOTIFICATION = 25;
      private const ushort FN_FIND_FIELD_POSITION = 31;
      private const ushort FN_FIND_FIELD_LENGTH = 32;
      private const ushort FN_COPY_STRING_TO_FIELD = 33;
      private const ushort FN_COPY_FIELD_TO_STRING = 34;
      private const ushort FN_SET_CURSOR = 40;
      private const ushort FN_START_COMMUNICATION_NOTIFICATION = 80;
      private const ushort FN_QUERY_COMMUNICATION_EVENT = 81;
      private const ushort FN_STOP_COMMUNICATION_NOTIFICATION = 82;
      private const ushort FN_CONVERT_POSITION = 99;

      /// <summary>
      /// Besides coming back from the delegate, RC_NOT_CONNECTED is also produced by CallEhllApi
      /// itself when the delegate throws.
      /// </summary>
      private const ushort RC_OK = 0;
      private const ushort RC_NOT_CONNECTED = 1;
      private const ushort RC_INHIBITED = 5;
      private const ushort RC_TRUNCATED = 6;
      private const ushort RC_INVALID_SESSION = 9998;
      private const ushort RC_INVALID_CONVERSION_TYPE = 9999;

      private HllapiDelegate _hllapi;
      private string _sessionName = string.Empty;
      /// <summary>
      /// Used for every string-to-byte conversion and back. It stays Encoding.Default when the
      /// constructor gets a null encoding name.
      /// </summary>
      private Encoding _encoding = Encoding.Default;
      private static readonly int MAX_PS_SIZE = 3564;
      /// <summary>
      /// Selects the buffer layouts. In enhanced mode, session-scoped buffers are wider and the
      /// option letter sits at offset 4; otherwise it sits at offset 1, right after the session
      /// byte.
      /// </summary>
      private bool EnhancedMode = true;

      public EhllapiWrapper(HllapiDelegate hllapi, string encoding, bool enhancedMode = true)
    {
          _hllapi = hllapi;
          EnhancedMode = enhancedMode;
          if (encoding != null) {
              // Registering the code-pages provider lets GetEncoding resolve legacy code-page
              // names that .NET does not include by default. An unknown name still makes
              // GetEncoding throw, so construction fails.
              Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
              _encoding = Encoding.GetEncoding(encoding);
          }
      }

      /// <summary>
      /// Returns the first character of the session name as one byte, or a space when the name is
      /// null or empty.
      /// </summary>
      byte GetSessionNameByte() {
          return GetByte(string.IsNullOrEmpty(_sessionName) ? SPACE : _sessionName[0]);
      }

      /// <summary>
      /// Keeps only the first byte of the character's encoding, so a character that encodes to
      /// several bytes is cut to its lead byte. When the encoding yields no bytes at all, a space
      /// is returned.
      /// </summary>
      byte GetByte(char c) {
          byte[] b = _encoding.GetBytes(new char[] { c });
          return b.Length != 0 ? b[0] : (byte)SPACE;
      }

      private byte[] GetBytes(string data)
    {
          return _encoding.GetBytes(data);
      }

      /// <summary>
      /// This is the single call site for the delegate. Callers' locals are passed by reference, so
      /// a value preset by the caller (such as a position placed in the return-code slot) is in the
      /// variable the delegate receives. Whatever the delegate writes lands back in the caller's
      /// variables. The return value always equals the returnCode out value.
      /// </summary>
      ushort CallEhllApi(out ushort functionCode, byte[] data, out ushort length, out ushort returnCode)
    {
          try
        {            
              _hllapi(out functionCode, data, out length, out returnCode);
              // For these three functions a non-zero return code is not logged as a warning;
              // ConvertPosition, for one, reads a column from it.
              if (functionCode != FN_CONVERT_POSITION && 
                  functionCode != FN_FIND_FIELD_POSITION && 
                  functionCode != FN_FIND_FIELD_LENGTH &&
                  returnCode != RC_OK)
              {
                  UiPath.Terminal.Helpers.Log.Instance.Warn("EhllapiWrapper.CallEhllApi({0}) returned {1}", functionCode, returnCode);
              }
              return returnCode;
          }
          catch (Exception ex)
          {
              UiPath.Terminal.Helpers.Log.Instance.Error("Error calling hllapi function: {0}", ex.Message);
              // Any exception from the delegate is logged and turned into RC_NOT_CONNECTED, with
              // length and function code zeroed, so callers see an ordinary failure code instead
              // of the exception.
              length = 0;
              functionCode = 0;
              returnCode = RC_NOT_CONNECTED;
              return returnCode;
          }
      }

      public ushort Connect(string sessionName)
    {
          _sessionName = sessionName;

          ushort functionCode = FN_CONNECT;
          // Only byte 0, the session letter, is filled. In enhanced mode the other three bytes
          // stay zero.
          byte[] data = new byte[EnhancedMode ? 4 : 1];
          data[0] = GetSessionNameByte();

          ushort length = (ushort)data.Length;
          ushort returnCode = RC_OK;
          CallEhllApi(out functionCode, data, out length, out returnCode);
          return returnCode;
      } 

      public ushort Disconnect()
    {
          ushort functionCode = FN_DISCONNECT;
          // Sends an empty buffer with length 0 and no session byte.
          byte[] data = GetBytes("");

          ushort length = (ushort)data.Length;
          ushort returnCode = RC_OK;
          CallEhllApi(out functionCode, data, out length, out returnCode);
          return returnCode;
      }
      
      public ushort SetCursorPos(int position)
    {
          ushort functionCode = FN_SET_CURSOR;
          byte[] data = GetBytes("");
          ushort length = (ushort)data.Length;
          // The target position travels in the return-code slot. The cast keeps only the low 16
          // bits, so 65536 would arrive as 0; the same holds for every position cast below.
          ushort returnCode = (ushort)position;

          CallEhllApi(out functionCode, data, out length, out returnCode);
          return returnCode;
      }

      public ushort GetCursorPos(out int position)
    {
          position = 0;

          ushort functionCode = FN_QUERY_CURSOR;
          byte[] data = GetBytes(""); // cant be null
          ushort length = (ushort)data.Length;
          ushort returnCode = RC_OK;
          
          CallEhllApi(out functionCode, data, out length, out returnCode);
          if (returnCode == RC_OK)
          {
              // On success the cursor position is read from the length slot, not from the buffer.
              position = length;
          }

          return returnCode;
      }

      public ushort SendStr(string keys)
    {
          ushort functionCode = FN_SEND_KEY;
          // The length is the key string's encoded byte count, not its character count.
          byte[] data = GetBytes(keys);
          ushort length = (ushort)data.Length;
          ushort returnCode = RC_OK;
          
          CallEhllApi(out functionCode, data, out length, out returnCode);
          return returnCode;
      }
      
      public ushort ReadScreen(int position, int len, out string text)
    {
          text = string.Empty;

          ushort functionCode = FN_COPY_PS_TO_STRING;
          // The buffer is sized in bytes from len, so with a multi-byte encoding it holds fewer
          // than len characters. A negative len throws here.
          byte[] data = new byte[len];
          ushort length = (ushort)data.Length;
          ushort returnCode = (ushort)position;
          CallEhllApi(out functionCode, data, out length, out returnCode);
          // Text is decoded from the whole buffer on success and also on RC_INHIBITED. Bytes the
          // call did not write stay zero and are decoded as well.
          if (returnCode == RC_OK || RC_INHIBITED == returnCode)
          {
              text = _encoding.GetString(data);
          }
          return returnCode;
      }

      public ushort FindCurrentFieldPosition(int start, out int position)
    {
          position = 0;

          ushort functionCode = FN_FIND_FIELD_POSITION;
          byte[] data = GetBytes(CURRENT_FIELD);
          ushort length = (ushort)data.Length;
          // The search start rides in the return-code slot; on success, the position comes back in
          // the length slot.
          ushort returnCode = (ushort)start;

          CallEhllApi(out functionCode, data, out length, out returnCode);
          if (returnCode == RC_OK)
          {
              position = length;
          }

          return returnCode;
      }

      public ushort FindNextFieldPosition(int start, out int position)
    {
          position = 0;

          ushort functionCode = FN_FIND_FIELD_POSITION;
          byte[] data = GetBytes(NEXT_FIELD);
          ushort length = (ushort)data.Length;
          ushort returnCode = (ushort)start;

          CallEhllApi(out functionCode, data, out length, out returnCode);
          if (returnCode == RC_OK)
          {
              position = length;
          }

          return returnCode;
      }

      /// <summary>
      /// Unlike the two-argument overload, this one builds its request in FindFieldPosition and
      /// filters fields by protection.
      /// </summary>
      public ushort FindNextFieldPosition(int start, bool protectedFields, out int position)
    {
        return FindFieldPosition(start, protectedFields, false, out position);
      }

      public ushort FindPrevFieldPosition(int start, bool protectedFields, out int position)
    {
        return FindFieldPosition(start, protectedFields, true, out position);
      }

      public ushort FindFieldPosition(int start, bool protectedFields, bool previousField, out int position)
    {
          position = 0;

          ushort functionCode = FN_FIND_FIELD_POSITION;
          byte[] data = new byte[2];
          // Byte 0 picks the direction (P previous, N next) and byte 1 picks protected (P) or
          // unprotected (U). For example, previousField true with protectedFields false sends P
          // then U.
          data[0] = GetBytes(previousField ? PREV : NEXT)[0];
          data[1] = GetBytes(protectedFields ? PROTECTED : UNPROTECTED)[0];
          ushort length = (ushort)data.Length;
          ushort returnCode = (ushort)start;

          CallEhllApi(out functionCode, data, out length, out returnCode);
          if (returnCode == RC_OK)
          {
              position = length;
          }

          return returnCode;
      }

      public ushort FindCurrentFieldLength(int start, out int fieldLength)
    {
          fieldLength = 0;

          ushort functionCode = FN_FIND_FIELD_LENGTH;
          // Sends the same request as FindCurrentFieldPosition, but the length slot returns the
          // field's length instead of its position.
          byte[] data = GetBytes(CURRENT_FIELD);
          ushort length = (ushort)data.Length;
          ushort returnCode = (ushort)start;

          CallEhllApi(out functionCode, data, out length, out returnCode);
          if (returnCode == RC_OK)
          {
              fieldLength = length;
          }

          return returnCode;
      }

      public ushort CopyFieldToString(int position, int fieldLength, out string text)
    {
          text = string.Empty;

          ushort functionCode = FN_COPY_FIELD_TO_STRING;
          // The buffer is pre-filled with fieldLength encoded spaces, so any part the call does
          // not overwrite reads back as spaces. In a single-byte encoding, fieldLength 5 gives a
          // 5-byte buffer.
          byte[] data = GetBytes(new string(SPACE, fieldLength));
          ushort length = (ushort)data.Length;
          ushort returnCode = (ushort)position;

          CallEhllApi(out functionCode, data, out length, out returnCode);
          // Truncated and inhibited results still return the text, with the code flattened to
          // RC_OK, so callers cannot tell them apart from a full copy.
          if (returnCode == RC_OK || RC_TRUNCATED == returnCode || RC_INHIBITED == returnCode)
          {
              text = _encoding.GetString(data);
              return RC_OK;
          }
          return returnCode;
      }

      public ushort CopyStringToField(int position, string text)
    {
          ushort functionCode = FN_COPY_STRING_TO_FIELD;
          byte[] data = GetBytes(text);
          ushort length = (ushort)data.Length;
          ushort returnCode = (ushort)position;

          CallEhllApi(out functionCode, data, out length, out returnCode);
          return returnCode;
      }
      
      public ushort ConvertPosition(int position, out int row, out int column)
    {
          row = column = 0;

          ushort functionCode = FN_CONVERT_POSITION;
          // Session byte at 0 and the conversion letter at offset 4 of 8 bytes, or at offset 1 of
          // 2 bytes. 'P' asks for a position to be turned into row and column.
          byte[] data = new byte[EnhancedMode ? 8 : 2];
          data[0] = GetSessionNameByte();
          data[EnhancedMode ? 4 : 1] = GetByte('P');

          ushort length = (ushort)data.Length;
          ushort returnCode = (ushort)position;

          CallEhllApi(out functionCode, data, out length, out returnCode);
          // Any positive code other than the two invalid codes is a result: row from the length
          // slot, column from the return code. For example, length 3 and return 12 give row 3,
          // column 12, reported as RC_OK. A return of 0 is passed through unchanged, with row and
          // column left at 0.
          if (0 < returnCode && 
              RC_OK != returnCode && 
              RC_INVALID_SESSION != returnCode && 
              RC_INVALID_CONVERSION_TYPE != returnCode)
          {
              row = length;
              column = returnCode;
              return RC_OK;
          }
          return returnCode;
      }

      public ushort ConvertPosition(int row, int column, out int position)
    {
          position = 0;

          ushort functionCode = FN_CONVERT_POSITION;
          byte[] data = new byte[EnhancedMode ? 8 : 2];
          data[0] = GetSessionNameByte();
          // 'R' asks for the reverse conversion. The row goes in the length slot and the column in
          // the return-code slot.
          data[EnhancedMode ? 4 : 1] = GetByte('R');

          ushort length = (ushort)row;
          ushort returnCode = (ushort)column;

          CallEhllApi(out functionCode, data, out length, out returnCode);
          // Uses the same success test as the other overload; here the whole return code is the
          // position.
          if (0 < returnCode && 
              RC_OK != returnCode && 
              RC_INVALID_SESSION != returnCode && 
              RC_INVALID_CONVERSION_TYPE != returnCode)
          {
              position = returnCode;
              return RC_OK;
          }
          return returnCode;
      }

      public ushort ReadScreenInformation(out byte[] data) 
    {
          ushort functionCode = FN_COPY_PS;
          data = new byte[MAX_PS_SIZE * 4]; // SHOULD ALSO ACCOMODATE NON-ENGLISH CHARACTERS - UTF8 uses 4 bytes
          ushort length = (ushort)data.Length;
          ushort returnCode = RC_OK;

          CallEhllApi(out functionCode, data, out length, out returnCode);
          // On success the buffer is cut to the byte count returned in the length slot. Any
          // failure yields an empty array, not partial data.
          if (returnCode == RC_OK)
          {
              Array.Resize(ref data, length);
          }
          else
          {
              data = new byte[] { };
          }
          return returnCode;
      }

      public ushort QuerySessionStatus(out byte[] data)
    {
          ushort functionCode = FN_QUERY_SESSION_STATUS;

          // Byte 0 names the session and byte 1 is a space. The filled buffer is handed back raw
          // for the caller to parse.
          data = new byte[EnhancedMode ? 20 : 18];
          data[0] = GetSessionNameByte();
          data[1] = GetByte(SPACE); // Parameters data buffer space 

          ushort length = (ushort)data.Length;
          ushort returnCode = RC_OK;
          
          CallEhllApi(out functionCode, data, out length, out returnCode);
          return returnCode;
      }
      
      public ushort StartHostNotification()
    {
          ushort functionCode = FN_START_HOST_NOTIFICATION;
          // Enhanced mode uses 16 bytes with 'P' at offset 4; otherwise 7 bytes with 'P' at offset
          // 1.
          byte[] data = new byte[EnhancedMode ? 16 : 7];
          data[0] = GetSessionNameByte();
          data[EnhancedMode ? 4 : 1] = GetByte('P');

          ushort length = (ushort)data.Length;
          ushort returnCode = RC_OK;

          CallEhllApi(out functionCode, data, out length, out returnCode);
          return returnCode;
      }

      public ushort StopHostNotification()
    {
          ushort functionCode = FN_STOP_HOST_NOTIFICATION;
          byte[] data = new byte[EnhancedMode ? 4 : 1];
          data[0] = GetSessionNameByte();
      
          ushort length = (ushort)data.Length;
          ushort returnCode = RC_OK;

          CallEhllApi(out functionCode, data, out length, out returnCode);
          return returnCode;
      }

      public ushort QueryHostUpdate()
    {
          ushort functionCode = FN_QUERY_HOST_UPDATE;
          byte[] data = new byte[EnhancedMode ? 4 : 1];
          // Only the return code is reported; nothing is read back from the buffer.
          data[0] = GetSessionNameByte();

          ushort length = (ushort)data.Length;
          ushort returnCode = RC_OK;

          CallEhllApi(out functionCode, data, out length, out returnCode);
          return returnCode;
      }

      public ushort Pause()
    {
          ushort functionCode = FN_PAUSE;
          byte[] data = GetBytes("");

          // The length slot is set to 1 although the buffer is empty, so here the length is not
          // the buffer's size.
          ushort length = 1;
          ushort returnCode = RC_OK;

          CallEhllApi(out functionCode, data, out length, out returnCode);
          return returnCode;
      }

      public ushort StartCommunicationNotification()
    {
          ushort functionCode = FN_START_COMMUNICATION_NOTIFICATION;
          // The communication-event calls use a fixed layout, with the session byte at 0 and 'C'
          // at offset 4, whatever EnhancedMode is.
          byte[] data = new byte[16];
          data[0] = GetSessionNameByte();
          data[4] = GetByte('C');

          ushort length = (ushort)data.Length;
          ushort returnCode = RC_OK;

          CallEhllApi(out functionCode, data, out length, out returnCode);
          return returnCode;
      }

      public ushort StopCommunicationNotification()
    {
          ushort functionCode = FN_STOP_COMMUNICATION_NOTIFICATION;
          byte[] data = new byte[4];
          data[0] = GetSessionNameByte();

          ushort length = (ushort)data.Length;
          ushort returnCode = RC_OK;

          CallEhllApi(out functionCode, data, out length, out returnCode);
          return returnCode;
      }

      public ushort QueryCommunicationEvent() 
    {
          ushort functionCode = FN_QUERY_COMMUNICATION_EVENT;
          byte[] data = new byte[4];
          data[0] = GetSessionNameByte();

          ushort length = (ushort)data.Length;
          ushort returnCode = RC_OK;

          CallEhllApi(out functionCode, data, out length, out returnCode);
          return returnCode;
      }

      public ushort SetSessionParameters(string parameters)
    {
          ushort functionCode = FN_SET_SESSION_PARAMETERS;
          // The parameters go as one encoded string; their syntax is left to the caller.
          byte[] data = GetBytes(parameters);
          ushort length = (ushort)data.Length;
          ushort returnCode = RC_OK;

          CallEhllApi(out functionCode, data, out length, out returnCode);
          return returnCode;
      }

      public ushort Wait()
    {
          ushort functionCode = FN_WAIT;
          byte[] data = GetBytes("");
          ushort length = (ushort)data.Length;
          ushort returnCode = RC_OK;

          CallEhllApi(out functionCode, data, out length, out returnCode);
          return returnCode;
      }
  }
}
