/*
 * Defines the outer frame of the protocol: a type plus optional CallMessage and BackMessage
 * sub-messages, encoded as protobuf through the Google.ProtocolBuffers API. A Builder fills one
 * instance in place, and Build returns that same instance, so calling a setter after Build changes
 * the message already built. WriteTo always writes the type but writes a sub-message only when it
 * was set. MergeFrom reads tags until the input ends and skips fields it does not know.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.ProtocolBuffers;

#region Messages
/// <summary>
/// One frame on the wire: its type, and the CallMessage or BackMessage that carries its text. A
/// sub-message that was not set reads as an empty one.
/// </summary>
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
public sealed partial class DefeatMessage : pb::IMessageLite {
  public const int TypeFieldNumber = 1;
  /// <summary>
  /// HeartBeat is 0, so a frame whose type field is absent reads as a heartbeat.
  /// </summary>
  private global::DefeatMessage.Types.Type type_ = global::DefeatMessage.Types.Type.HeartBeat;
  public global::DefeatMessage.Types.Type Type {
    get { return type_; }
  }

  public const int CallMessageFieldNumber = 2;
  private global::CallMessage callMessage_;
  public global::CallMessage CallMessage {
    // Readers never get null: an absent sub-message reads as the default instance, whose fields
    // are empty.
    get { return callMessage_ ?? global::CallMessage.DefaultInstance; }
  }

  public const int BackMessageFieldNumber = 3;
  private global::BackMessage backMessage_;
  public global::BackMessage BackMessage {
    get { return backMessage_ ?? global::BackMessage.DefaultInstance; }
  }

  public void WriteTo(pb::CodedOutputStream output) {
    output.WriteEnum(TypeFieldNumber, (int) Type);
    if (callMessage_ != null) {
      output.WriteMessage(CallMessageFieldNumber, callMessage_);
    }
    if (backMessage_ != null) {
      output.WriteMessage(BackMessageFieldNumber, backMessage_);
    }
  }

  public static DefeatMessage ParseFrom(byte[] data) {
    // The data must hold exactly one message with no length prefix; parsing runs to the end of the
    // array.
    return CreateBuilder().MergeFrom(pb::CodedInputStream.CreateInstance(data)).Build();
  }

  public static Builder CreateBuilder() {
    return new Builder();
  }

  #region Nested types
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public static class Types {
    /// <summary>
    /// These numbers are the values sent on the wire, so both ends must use the same numbering.
    /// </summary>
    public enum Type {
      HeartBeat = 0,
      CallMessage = 1,
      BackMessage = 2,
      ZipBackMessage = 3,
      Ban = 4,
    }

  }
  #endregion

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public sealed partial class Builder {
    private DefeatMessage result = new DefeatMessage();

    public Builder MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while (input.ReadTag(out tag)) {
        switch (tag) {
          // A tag is the field number shifted left 3, ORed with the wire type: field 1 as a varint
          // is (1<<3)|0 = 8, while fields 2 and 3, which are length-delimited, give (2<<3)|2 = 18
          // and (3<<3)|2 = 26.
          case 8: {
            // The cast does not check the range, so a number outside 0 to 4 is kept as an unnamed
            // Type value.
            result.type_ = (global::DefeatMessage.Types.Type) input.ReadEnum();
            break;
          }
          case 18: {
            result.callMessage_ = global::CallMessage.ParseFrom(input.ReadBytes());
            break;
          }
          case 26: {
            result.backMessage_ = global::BackMessage.ParseFrom(input.ReadBytes());
            break;
          }
          default: {
            // Skipped fields are not kept, so WriteTo does not send them on.
            input.SkipField();
            break;
          }
        }
      }
      return this;
    }

    public Builder SetType(global::DefeatMessage.Types.Type value) {
      result.type_ = value;
      return this;
    }

    public Builder SetCallMessage(global::CallMessage value) {
      result.callMessage_ = value;
      return this;
    }

    public Builder SetBackMessage(global::BackMessage value) {
      result.backMessage_ = value;
      return this;
    }

    public DefeatMessage Build() {
      return result;
    }
  }
}
#endregion

#pragma warning restore 1591, 0612, 3021
#endregion Designer generated code
