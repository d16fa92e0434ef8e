/*
 * Same shape as ModelItem: empty default name plus false selection flag.
 */
namespace Common.MLClasses
{
    public class RecordingItem
    {
        public RecordingItem()
        {
        }
        public string Name { get; set; } = string.Empty;
        public bool IsSelected { get; set; }
    }
}
