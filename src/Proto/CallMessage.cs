#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.ProtocolBuffers;
using pbc = global::Google.ProtocolBuffers.Collections;
using pbd = global::Google.ProtocolBuffers.Descriptors;
using scg = global::System.Collections.Generic;
namespace Proto {

  #region Messages
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public static class CallMessage {

    #region Extension registration
    public static void RegisterAllExtensions(pb::ExtensionRegistry registry) {
    }
    #endregion
    #region Static variables
    internal static pbd::MessageDescriptor internal__static_CallMessage__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::CallMessage, global::CallMessage.Builder> internal__static_CallMessage__FieldAccessorTable;
    #endregion
    #region Descriptor
    public static pbd::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    private static pbd::FileDescriptor descriptor;
    
    /// <summary>
    /// The static constructor parses the embedded descriptor data once, before any member of this
    /// class is first used. Until it completes, Descriptor and the accessor table are null.
    /// </summary>
    static CallMessage() {
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
        "ChFDYWxsTWVzc2FnZS5wcm90byIeCgtDYWxsTWVzc2FnZRIPCgdjb250ZW50", 
        "GAEgASgJ"));
      // The assigner runs inside InternalBuildGeneratedFileFrom. It takes MessageTypes[0], so the
      // message must be the first type in the file. Returning null means there are no extensions
      // to register.
      pbd::FileDescriptor.InternalDescriptorAssigner assigner = delegate(pbd::FileDescriptor root) {
        descriptor = root;
        internal__static_CallMessage__Descriptor = Descriptor.MessageTypes[0];
        internal__static_CallMessage__FieldAccessorTable =
            new pb::FieldAccess.FieldAccessorTable<global::CallMessage, global::CallMessage.Builder>(internal__static_CallMessage__Descriptor,
                new string[] { "Content", });
        return null;
      };
      pbd::FileDescriptor.InternalBuildGeneratedFileFrom(descriptorData,
          new pbd::FileDescriptor[] {
          }, assigner);
    }
    #endregion
    
  }
  #endregion

}

#pragma warning restore 1591, 0612, 3021
#endregion Designer generated code
