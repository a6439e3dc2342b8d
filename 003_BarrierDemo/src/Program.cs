/*
 * Starts ten tasks that each print the numbers 0 to 9, with a shared barrier holding every task
 * until all ten have printed the current number, so each output line holds ten copies of one
 * digit.
 */
namespace BarrierDemo
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    class Program
    {
        private const int ileZadan = 10;
        static void Main(string[] args)
        {
            Action action = new Action(() =>
            {
                for (int i = 0; i < ileZadan; i++)
                {
                    Console.Write(i.ToString());
                    // Blocks until all ileZadan tasks have arrived in this phase.
                    barrier.SignalAndWait();
                }
            });

            Task[] taskArray = new Task[ileZadan];
            for (int i = 0; i < ileZadan; i++)
            {
                taskArray[i] = new Task(action);
                taskArray[i].Start();
            }

            // Keeps Main running, since pool tasks do not keep the process alive.
            Console.ReadLine();
        }

        /// <summary>
        /// The participant count must equal the number of tasks. The action runs once per phase,
        /// after the tenth signal, ending each line.
        /// </summary>
        static Barrier barrier = new Barrier(
            ileZadan,
            (_b) => {
                Console.WriteLine();
            }
            );
    }
}
