/*
 * Lets XAML show translated text that refreshes in place. The markup extension binds its key to
 * the indexer of the Translator singleton, and a call to Invalidate makes every such binding read
 * its value from TranslationService again.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using WindowsFirewallControl.Services;

namespace WindowsFirewallControl.Converters
{
    internal class l : MarkupExtension
    {
        [ConstructorArgument("Text")]
        public string Text { get; }

        public l(string text)
        {
            this.Text = text;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var binding = new Binding();
            binding.Mode = BindingMode.OneWay;
            // The bracketed path targets the indexer, so the key "778" becomes the path [778],
            // which calls this["778"].
            binding.Path = new PropertyPath($"[{this.Text}]");
            binding.Source = Translator.Instance;

            return binding.ProvideValue(serviceProvider);
        }
    }

    public class Translator : INotifyPropertyChanged
    {
        public static Translator Instance { get; } = new Translator();

		private Translator()
        {
        }

        public string this[string text] => TranslationService.GetValue(text);

        public void Invalidate()
        {
            // WPF reads "Item[]" as a change to all indexer values, so this one event refreshes
            // every key at once.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
