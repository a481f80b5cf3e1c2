/*
 * Entry behavior that formats typed text to a mask, where each 'X' is a free character and every
 * other mask character is a literal inserted automatically. Setting Mask rebuilds a map from index
 * to literal. Each TextChanged then trims overflow and inserts missing literals. Writing
 * Entry.Text raises TextChanged again, which repeats until the text is stable.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace GalvaFen.Extensions
{
    public class MaskedBehavior : Behavior<Entry>
    {
        private string _mask = "";
        private IDictionary<int, char> _positions;  

        public string Mask
        {
            get { return _mask; }
            set
            {
                _mask = value;
                SetPositions();
            }
        }

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        /// <summary>
        /// A null or empty mask clears the map, which makes the text handler do nothing.
        /// </summary>
        private void SetPositions()
        {
            if (string.IsNullOrEmpty(Mask))
            {
                _positions = null;
                return;
            }

            var positions = new Dictionary<int, char>();
            for (int i = 0; i < Mask.Length; i++)
            {
                if (Mask[i] != 'X')
                {
                    positions.Add(i, Mask[i]);
                }
            }

            _positions = positions;
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            var entry = sender as Entry;
            var text = entry.Text;

            if (string.IsNullOrWhiteSpace(text) || _positions == null)
                return;

            // Drops only the last character; the resulting TextChanged rechecks the length.
            if (text.Length > _mask.Length)
            {
                entry.Text = text.Remove(text.Length - 1);
                return;
            }

            // Example with mask "XX/XX": typing "123" finds '3' at index 2 and inserts '/', giving
            // "12/3". The next pass sees '/' there and changes nothing.
            foreach (var position in _positions)
            {
                if (text.Length >= position.Key + 1)
                {
                    var value = position.Value.ToString();
                    if (text.Substring(position.Key, 1) != value)
                    {
                        text = text.Insert(position.Key, value);
                    }
                }
            }

            if (entry.Text != text)
                entry.Text = text;
        }
    }
}
