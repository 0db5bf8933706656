/*
 * Pairs a shown text with any value; ToString returns only the text.
 */
namespace com.quasato.util
{
    public class ComboboxItem
    {
        public string Text { get; set; }
        public object Value { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }
}
