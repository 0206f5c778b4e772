namespace Torviza.Utilities
{
    public static class TimeConverter
    {
        /// <summary>
        /// Minutes, seconds and hundredths, as "mm:ss:cc"; for example 83450 gives "01:23:45".
        /// </summary>
        public static string GetStopwatchString(int milliseconds)
        {
            int minutes = milliseconds / 60000;
            int seconds = milliseconds / 1000 % 60;
            int hundredths = milliseconds / 10 % 100;
            return string.Format("{0:00}:{1:00}:{2:00}", minutes, seconds, hundredths);
        }
    }
}
