/*
 * Gives Type a GetTypeInfo extension method that returns its argument.
 */
namespace System.Reflection {
    internal static class IntrospectionExtensions {
        public static Type GetTypeInfo(this Type type) {
            // Nothing is wrapped or copied, so a null receiver comes back as null.
            return type;
        }
    }
}
