/*
 * Holds an immutable card title and description, set once by the constructor.
 */
namespace Common.MLClasses
{
    public class CardModel
    {
        public string Title { get; }
        public string Description { get; }

        public CardModel(string title, string description)
        {
            Title = title;
            Description = description;
        }
    }
}
