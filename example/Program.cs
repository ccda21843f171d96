using System;
using System.Collections.Specialized;

namespace QuabeTix.Example
{
    /// <summary>
    /// Polls the URL given on the command line once for each line read from standard input, and
    /// prints each variable's previous and current value, as a WPF view's code-behind would show
    /// them. The last three raw responses are kept in an ObservableQueue.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: QuabeTix.Example URL");
                return;
            }

            URLData urlData = new URLData(args[0], "Example", null, "", true, "&", "=", 0, "URLData", "(no value)");
            ObservableQueue<string> responses = new ObservableQueue<string>();
            responses.CollectionChanged += (sender, e) =>
            {
                object item = e.Action == NotifyCollectionChangedAction.Add ? e.NewItems[0] : e.OldItems[0];
                Console.WriteLine("responses " + e.Action + ": " + item);
            };

            while (Console.ReadLine() != null)
            {
                urlData.Refresh();
                for (int index = 0; index < urlData.VariableNames.Count; index++)
                {
                    Console.WriteLine(urlData.VariableNames[index] + ": previous " + urlData.VariablePreviousData[index] + ", current " + urlData.VariableData[index]);
                }

                responses.Enqueue(urlData.RawData);
                if (responses.Count > 3)
                {
                    responses.Dequeue();
                }
            }
        }
    }
}
