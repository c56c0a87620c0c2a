/*
 * Protocol Buffers code for a message with one string field, Content, numbered 1. On first use,
 * the static class turns the embedded descriptor bytes into a file descriptor and links the field
 * name to accessors. The sealed class in the global namespace stores the value, serializes it, and
 * parses it back through its Builder.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.ProtocolBuffers;
using pbd = global::Google.ProtocolBuffers.Descriptors;
using scg = global::System.Collections.Generic;
namespace Proto {

  #region Messages
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public static class CallMessage {

    #region Extension registration
    /// <summary>
    /// Empty because this message declares no extensions.
    /// </summary>
    public static void RegisterAllExtensions(pb::ExtensionRegistry registry) {
    }
    #endregion
    #region Static variables
    internal static pbd::MessageDescriptor internal__static_CallMessage__Descriptor;
    /// <summary>
    /// Links the single field name Content to accessors on the global CallMessage type and its
    /// Builder, not on this static class of the same name.
    /// </summary>
    internal static pb::FieldAccess.FieldAccessorTable<global::CallMessage, global::CallMessage.Builder> internal__static_CallMessage__FieldAccessorTable;
    #endregion
    #region Descriptor
    public static pbd::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    private static pbd::FileDescriptor descriptor;
    
    /// <summary>
    /// Runs once before the static class is first touched. The assigner callback keeps the built
    /// descriptor and sets both static fields.
    /// </summary>
    static CallMessage() {
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
        "ChFDYWxsTWVzc2FnZS5wcm90byIeCgtDYWxsTWVzc2FnZRIPCgdjb250ZW50", 
        "GAEgASgJ"));
      pbd::FileDescriptor.InternalDescriptorAssigner assigner = delegate(pbd::FileDescriptor root) {
        descriptor = root;
        internal__static_CallMessage__Descriptor = Descriptor.MessageTypes[0];
        internal__static_CallMessage__FieldAccessorTable =
            new pb::FieldAccess.FieldAccessorTable<global::CallMessage, global::CallMessage.Builder>(internal__static_CallMessage__Descriptor,
                new string[] { "Content", });
        return null;
      };
      // No other proto files are listed as dependencies, hence the empty array.
      pbd::FileDescriptor.InternalBuildGeneratedFileFrom(descriptorData,
          new pbd::FileDescriptor[] {
          }, assigner);
    }
    #endregion
    
  }
  #endregion

}

  #region Messages
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public sealed partial class CallMessage : pb::IMessageLite {
    /// <summary>
    /// Shared instance whose Content is the empty string.
    /// </summary>
    private static readonly CallMessage defaultInstance = new CallMessage();
    public static CallMessage DefaultInstance {
      get { return defaultInstance; }
    }

    public const int ContentFieldNumber = 1;
    /// <summary>
    /// Defaults to an empty string rather than null, so an unset message still has a string to
    /// write.
    /// </summary>
    private string content_ = "";
    public string Content {
      get { return content_; }
    }

    /// <summary>
    /// Field 1 is written even when Content is empty, so the empty value is encoded explicitly
    /// rather than left out.
    /// </summary>
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteString(ContentFieldNumber, Content);
    }

    /// <summary>
    /// A fresh builder is used, so a field missing from data stays at its empty default.
    /// </summary>
    public static CallMessage ParseFrom(byte[] data) {
      return CreateBuilder().MergeFrom(pb::CodedInputStream.CreateInstance(data)).Build();
    }

    public static Builder CreateBuilder() {
      return new Builder();
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public sealed partial class Builder {
      private CallMessage result = new CallMessage();

      public Builder MergeFrom(pb::CodedInputStream input) {
        uint tag;
        while (input.ReadTag(out tag)) {
          switch (tag) {
            // Tag 10 is field 1 with wire type 2 (length-delimited): (1 << 3) | 2 = 10. A second
            // field 1 replaces the first, so the last value wins.
            case 10: {
              result.content_ = input.ReadString();
              break;
            }
            // Unknown tags are skipped and not stored, so they do not survive serializing again.
            default: {
              input.SkipField();
              break;
            }
          }
        }
        return this;
      }

      /// <summary>
      /// Returns the same builder so calls can be chained.
      /// </summary>
      public Builder SetContent(string value) {
        result.content_ = value;
        return this;
      }

      public CallMessage Build() {
        return result;
      }
    }
  }
  #endregion

#pragma warning restore 1591, 0612, 3021
#endregion Designer generated code
