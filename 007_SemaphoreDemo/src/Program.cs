/*
 * Loops taking one slot of a named, system-wide semaphore, printing the count and releasing it
 * once a second, so running copies share the slots.
 */
using System;
using System.Threading;

namespace SemaphoreDemo
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("Aplikacja została uruchomiona");

            int noProc = Environment.ProcessorCount;
            Console.WriteLine("Ile wątków może być jednocześnie w sekcji krytycznej: " + noProc);

            // Initial and maximum counts both equal the processor count, capping how many holders
            // all processes together can have.
            Semaphore sem = new Semaphore(noProc, noProc, "BardzoUnikalnaNazwaSemafora");
            Console.WriteLine("Semafor został utworzony");

            Console.WriteLine();
            bool closing = false;

            while (true)
            {
                // Blocks while every slot is held, e.g. by copies paused in the Enter branch.
                sem.WaitOne();
                Console.Write('[');
                if (Console.KeyAvailable)
                {
                    ConsoleKeyInfo key = Console.ReadKey(true);

                    switch (key.Key)
                    {
                        case ConsoleKey.Enter:
                            Console.WriteLine();
                            Console.WriteLine("\n\nWątek został wstrzymany w sekcji krytycznej.\nNaciśnij Enter aby zwolnić muteks...");
                            // The slot stays held until Enter is pressed.
                            Console.ReadLine();
                            break;
                        case ConsoleKey.Escape:
                            closing = true;
                            break;
                    }
                }

                // Returns the count before releasing: with four processors and no other holder,
                // WaitOne leaves 3, so 3 is printed.
                int value = sem.Release();
                Console.Write(value + "]");

                if (closing)
                {
                    Console.WriteLine("\n\nKoniec.");
                    return;
                }

                Thread.Sleep(1000);
                Console.Write(" ");
            }
        }
    }
}
