using System;
using System.Threading;

namespace MutexDemo
{
    class Program
    {
        static void Main(string[] args)
        {
            // Wyświetl informację o uruchomieniu aplikacji
            Console.WriteLine("Aplikacja została uruchomiona");

            // Utworzenie muteksu z unikalną nazwą
            Mutex mutex = new Mutex(false, "BardzoUnikalnaNazwaMuteksu");

            // Wyświetl informację, że muteks został utworzony
            Console.WriteLine("Muteks został utworzony");
            Console.WriteLine();

            bool shouldExit = false;

            // Each pass brackets the time the mutex is held: "[" after acquiring it, "]" after
            // releasing it.
            while (true)
            {
                // Oczekiwanie na dostęp do sekcji krytycznej
                mutex.WaitOne();

                // Wyświetl znak start sekcji krytycznej
                Console.Write("[");

                if (Console.KeyAvailable)
                {
                    // Intercepting the key keeps it from being echoed between the brackets; it is
                    // read only when one is already waiting, so the loop never blocks on input.
                    var key = Console.ReadKey(true);

                    switch (key.Key)
                    {
                        case ConsoleKey.Enter:
                            // Zatrzymaj program w sekcji krytycznej
                            Console.WriteLine();
                            Console.WriteLine("\n\nWątek został wstrzymany w sekcji krytycznej.\nNaciśnij Enter aby zwolnić muteks...");
                            // Blocks while still owning the named mutex, so every other process
                            // that uses the same name stays stuck in WaitOne until Enter is
                            // pressed here.
                            Console.ReadLine();
                            break;

                        case ConsoleKey.Escape:
                            // Zakończ pętlę, która jest poza sekcją krytyczną
                            shouldExit = true;
                            break;
                    }
                }

                // Zwolnienie dostępu do sekcji krytycznej
                mutex.ReleaseMutex();

                // Wyświetl znak stop sekcji krytycznej
                Console.Write("]");

                // Sprawdź, czy należy zakończyć pętlę
                if (shouldExit)
                {
                    Console.WriteLine("\n\nKoniec.");
                    break;
                }
                else
                {
                    // Wstrzymaj wykonanie wątku na 1 sekundę poza sekcją krytyczną
                    Thread.Sleep(1000);
                    // The space separates one bracketed pass from the next.
                    Console.Write(" ");
                }
            }
        }
    }
}
