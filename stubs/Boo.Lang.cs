// Stand-in for the Boo runtime: the helpers that code converted from Boo calls.
namespace Boo.Lang.Runtime
{
    public static class RuntimeServices
    {
        public static bool EqualityOperator(object lhs, object rhs) => Equals(lhs, rhs);

        public static string op_Addition(string lhs, object rhs) => lhs + rhs;

        public static bool UnboxBoolean(object value) => (bool) value;
    }
}
