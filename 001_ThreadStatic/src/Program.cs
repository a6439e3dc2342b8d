/*
 * Queues four thread-pool work items that each increment and print a per-thread counter, showing
 * that every thread sees its own copy.
 */
using System;
using System.Threading;

namespace ThreadStatic
{
    class Program
    {
        [ThreadStatic]  //osobna kopia pola statycznego dla każdego wątku
        static int licznik = 0;

        static void Main(string[] args)
        {

            WaitCallback opis = (parametr) =>
            {
                // A pool thread that runs several items keeps its copy, so it may print 2 or more.
                Interlocked.Increment(ref licznik);
                Console.WriteLine("Wątek: " + Thread.CurrentThread.ManagedThreadId
                                + ", licznik=" + licznik);
            };
            for (int i = 0; i < 4; i++) ThreadPool.QueueUserWorkItem(opis, i);
            Console.ReadLine();
            // The main thread's copy is never incremented, so this prints 0.
            Console.WriteLine("Koniec, licznik=" + licznik);
        }
    }
}
