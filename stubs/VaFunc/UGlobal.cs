// Stands in for the outside VaFunc library. How the maker encodes the stored password is unknown,
// so Pass hands it on as connect.ini stores it.
namespace VaFunc
{
    public static class UGlobal
    {
        public static string Pass(string stored)
        {
            return stored;
        }
    }
}
