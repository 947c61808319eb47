/*
 * Carries a list of keys, DelKeys, from a request body as untyped objects.
 */
namespace DORDEBEX_Core
{
    public class SaveModel
    {
        public List<object> DelKeys { get; set; }
    }
}
