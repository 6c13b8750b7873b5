namespace AyaNova.Util
{

    /// <summary>
    /// 
    /// Util methods to deal with rounding decimal values ("rounding" money) for the app
    /// 
    /// By default, the Math.Round function uses MidpointRounding.ToEven when rounding values.
    /// This method of rounding also is known as Banking Method of Rounding or Round Half to Even.
    /// When working with financial objects, you almost never wish to use the ToEven approach.
    /// The MidpointRounding.AwayFromZero is the method of rounding you learned in grade school and is expected in the accounting arena.
    /// 
    /// REF: https://stackoverflow.com/questions/259801/c-rounding-to-2-decimal-places-in-financial-extension
    /// </summary>
    internal static class MoneyUtil
    {

        /// <summary>
        /// Use proper away from zero rounding and round to 2 places
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>     
        public static decimal Round(decimal d) => decimal.Round(d, 2, System.MidpointRounding.AwayFromZero);

    }


}//eons
