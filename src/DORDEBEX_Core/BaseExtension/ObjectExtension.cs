namespace DORDEBEX_Core.BaseExtension
{
    public static class ObjectExtension
    {
        /// <summary>
        /// An enum member (or any convertible value) to its number.
        /// </summary>
        public static int ObjToInt(this object value)
        {
            return Convert.ToInt32(value);
        }
    }
}
