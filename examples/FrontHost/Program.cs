/*
 * Runs an in-memory iikoFront host with the Dejavoo plug-in loaded and drives it with one command
 * per line from standard input, writing results to the console. The host is created first because
 * its constructor sets PluginContext.Operations and PluginContext.Integration, which the plug-in's
 * constructor reads. Each line is split into words and Run dispatches on the first word. Any
 * exception from a command is printed and the loop goes on until input ends, and then the plug-in
 * is disposed.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Plugin.App;
using Plugin.App.Services;
using Resto.Front.Api.InMemory;

namespace FrontHost
{
    /// <summary>
    /// The example: does iikoFront's part. Creates the in-memory host and the plug-in,
    /// then runs one command a line from standard input.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // args[0] is the configs directory; with no argument this throws before the loop,
            // outside the catch. The cashier PIN comes from the same GeneralConstantsService value
            // the plug-in authenticates with, and Console.WriteLine makes printed documents and
            // popups appear on the console too.
            var host = new InMemoryFront(args[0], new GeneralConstantsService().IikoUserPin, Console.WriteLine);
            using (new DejavooPlugin())
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    // RemoveEmptyEntries keeps repeated spaces from producing empty words, and a
                    // blank line gives zero words, which is skipped below.
                    var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    try
                    {
                        if (words.Length > 0)
                            Run(host, words);
                    }
                    catch (Exception ex)
                    {
                        // For example "pay 1 abc" prints "FormatException: ..." and the next line
                        // is still read.
                        Console.WriteLine($"{ex.GetType().Name}: {ex.Message}");
                    }
                }
            }
        }

        private static void Run(InMemoryFront host, string[] words)
        {
            // InvariantCulture makes "12.50" parse as twelve and a half on any machine locale.
            decimal Sum(int index) => decimal.Parse(words[index], CultureInfo.InvariantCulture);
            // Always reads the second word, so a command without an order number throws
            // IndexOutOfRangeException, which Main reports.
            int Number() => int.Parse(words[1]);
            switch (words[0])
            {
                case "order":
                    Console.WriteLine($"Order #{host.CreateOrder(Sum(1)).Number}");
                    break;
                case "delivery":
                    Console.WriteLine($"Delivery order #{host.CreateDeliveryOrder(Sum(1)).Number}");
                    break;
                case "pay":
                    // "pay 1 20.00" pays order #1 with the fixed "Dejavoo Card Pay" type.
                    host.Pay(Number(), "Dejavoo Card Pay", Sum(2));
                    Show(host, Number());
                    break;
                case "add":
                    // The type name is every word between the number and the last word. For "add 1
                    // Dejavoo Card Pay 5.00" there are 6 words, so Skip(2).Take(3) gives "Dejavoo
                    // Card Pay" and the sum is words[5]. With "add 1 5" the name is empty, and the
                    // type lookup fails.
                    host.AddPayment(Number(), string.Join(" ", words.Skip(2).Take(words.Length - 3)), Sum(words.Length - 1));
                    Show(host, Number());
                    break;
                case "refund":
                    // Every payment of the Dejavoo card type is returned one by one. Each return
                    // removes the item from the order, so the matches are collected into a list
                    // first.
                    foreach (var item in host.GetOrder(Number()).Payments.Where(item => item.Type.Name == "Dejavoo Card Pay").ToList())
                        host.ReturnPayment(Number(), item);
                    Show(host, Number());
                    break;
                case "bill":
                    host.PrintBill(Number());
                    break;
                case "button":
                    host.PressButton(string.Join(" ", words.Skip(1)));
                    break;
                case "show":
                    Show(host, Number());
                    break;
                case "wait":
                    // Fractional seconds are allowed. For example, "wait 31" lets the plug-in's
                    // 30-second remote pay timer tick at least once.
                    Thread.Sleep(TimeSpan.FromSeconds((double)Sum(1)));
                    break;
                default:
                    Console.WriteLine($"Unknown command: {words[0]}");
                    break;
            }
        }

        /// <summary>
        /// Prints the order's status and sum with two decimals, then each payment and donation.
        /// </summary>
        private static void Show(InMemoryFront host, int number)
        {
            var order = host.GetOrder(number);
            Console.WriteLine($"Order #{order.Number} {order.Status} sum {order.ResultSum:F2}");
            foreach (var item in order.Payments)
                Console.WriteLine($"  payment  {item.Type.Name} {item.Sum:F2}");
            foreach (var item in order.Donations)
                Console.WriteLine($"  donation {item.Type.Name} {item.Sum:F2}");
        }
    }
}
