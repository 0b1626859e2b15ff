using System.Threading.Tasks;

namespace RenlaDor.Utils
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Has no body; calling it marks the returned task as intentionally not awaited.
        /// </summary>
        public static void Forget(this Task task)
        {
            //do nothing
        }
    }
}
