/*
 * Gives each DBPlatform helper class a nested class reference whose static Instance names that
 * class as its instance type, so ObjectClass.Of finds these objects through their static field.
 * None of them sets FClassParent, so ClassParent on any of them yields null.
 */
namespace DBPlatform
{
    using Elrevia.Delphi;

    // The class references (metaclasses) of the DBPlatform helper classes.
    public partial class TPlatformBytes
    {
        public class PlatformBytesClass : ObjectClass
        {
            /// <summary>
            /// ObjectClass.Of runs the class constructor and returns this object, because its
            /// InstanceType equals the outer class. The other four metaclasses below follow the
            /// same pattern.
            /// </summary>
            public static PlatformBytesClass Instance = new PlatformBytesClass();
            public PlatformBytesClass() { FInstanceTypeHandle = typeof(TPlatformBytes).TypeHandle; }
        }
    }

    public partial class TPlatformField
    {
        public class PlatformFieldClass : ObjectClass
        {
            public static PlatformFieldClass Instance = new PlatformFieldClass();
            public PlatformFieldClass() { FInstanceTypeHandle = typeof(TPlatformField).TypeHandle; }
        }
    }

    public partial class TPlatformPSResult
    {
        public class PlatformPSResultClass : ObjectClass
        {
            public static PlatformPSResultClass Instance = new PlatformPSResultClass();
            public PlatformPSResultClass() { FInstanceTypeHandle = typeof(TPlatformPSResult).TypeHandle; }
        }
    }

    public partial class TPlatformRecordBuffer
    {
        public class PlatformRecordBufferClass : ObjectClass
        {
            public static PlatformRecordBufferClass Instance = new PlatformRecordBufferClass();
            public PlatformRecordBufferClass() { FInstanceTypeHandle = typeof(TPlatformRecordBuffer).TypeHandle; }
        }
    }

    public partial class TPlatformValueBuffer
    {
        public class PlatformValueBufferClass : ObjectClass
        {
            public static PlatformValueBufferClass Instance = new PlatformValueBufferClass();
            public PlatformValueBufferClass() { FInstanceTypeHandle = typeof(TPlatformValueBuffer).TypeHandle; }
        }
    }
}
