/*
 * Holds the names of bundles and scenes that failed or loaded, and formats the failed ones as a
 * readable message.
 */
namespace App.Globals
{
    public class LoadFailureReport
    {
        public string[] failedBundles;

        public string[] failedScenes;

        public string[] loadedBundles;

        public string[] loadedScenes;

        public LoadFailureReport()
        {
        }

        /// <summary>
        /// Only the failed lists are printed, and a null or empty list is skipped, so with no
        /// failures the result is just "Loading failed\n". For example, failedBundles {"a"} gives
        /// "Loading failed\n--Failed bundles--\na\n".
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            stringBuilder.Append("Loading failed\n");
            if (this.failedBundles != null && this.failedBundles.Length > 0)
            {
                stringBuilder.Append("--Failed bundles--\n");
                string[] array = this.failedBundles;
                for (int i = 0; i < array.Length; i++)
                {
                    string value = array[i];
                    // Adding a string and a char appends the char as text.
                    stringBuilder.Append(value + '\n');
                }
            }
            if (this.failedScenes != null && this.failedScenes.Length > 0)
            {
                stringBuilder.Append("--Failed scenes--\n");
                string[] array2 = this.failedScenes;
                for (int j = 0; j < array2.Length; j++)
                {
                    string value2 = array2[j];
                    stringBuilder.Append(value2 + '\n');
                }
            }
            return stringBuilder.ToString();
        }
    }
}
