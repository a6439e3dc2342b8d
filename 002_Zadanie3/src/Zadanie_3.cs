/*
 * Calls one method from three threads on a synchronized context-bound object, so each start and
 * end pair prints unbroken.
 */
using System;
using System.Threading;
using System.Runtime.Remoting.Contexts;

namespace Zadanie_3
{
    /// <summary>
    /// Synchronization makes the context admit one caller at a time, so the other threads wait.
    /// </summary>
    [Synchronization]
    public class Klasa : ContextBoundObject
    {
        public void Metoda()
        {
            Console.WriteLine("Początek: " + Thread.CurrentThread.ManagedThreadId);
            Thread.Sleep(1000);
            Console.WriteLine("Koniec: " + Thread.CurrentThread.ManagedThreadId);
        }
    }

    class Program     
    {
        static void Main(string[] args)
        {
            Klasa obj = new Klasa();
            Thread t1 = new Thread(new ThreadStart(obj.Metoda));
            Thread t2 = new Thread(new ThreadStart(obj.Metoda));
            t1.Start();
            t2.Start();
            // The main thread is the third caller.
            obj.Metoda();
        }
    }
}
