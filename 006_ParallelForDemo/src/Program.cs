/*
 * Times one per-element computation over 10000 random doubles, first with plain loops and then
 * with Parallel.For, each repeated 100 times, and prints both durations in milliseconds. It then
 * runs a separate Parallel.For that draws random numbers from 0 to 6 and stops early when one is
 * 0.
 */
using System;
using System.Threading.Tasks;

namespace ParallelForDemo
{
    class Program
    {

        /// <summary>
        /// Repeats Asin(Sin(x)) ten times as CPU work; for inputs in [0,1) the result stays close
        /// to the input.
        /// </summary>
        static double obliczenia(double argument)
        {
            for (int i = 0; i < 10; i++)
                argument = Math.Asin(Math.Sin(argument));
            return argument;
        }

        static void Main(string[] args)
        {   
            int n = 10000;
            Random r = new Random();
            double[] tablica = new double[n];
            for (int i = 0; i < tablica.Length; i++)
                tablica[i] = r.NextDouble();
            int liczbaPowtorzen = 100;

            double[] wyniki = new double[tablica.Length];


            int poczatek, koniec;
            int i2;


            // TickCount is a millisecond counter, so the difference between two readings gives the
            // elapsed time.
            poczatek = Environment.TickCount;

            for (i2 = 0; i2 < liczbaPowtorzen; i2++)
                for (int i = 0; i < tablica.Length; i++)
                    wyniki[i] = obliczenia(tablica[i]);

            koniec = Environment.TickCount;


            Console.WriteLine("Obliczenia sekwencyjne trwały " + (koniec - poczatek) + " ms.");


            poczatek = Environment.TickCount;

            // Each Parallel.For call blocks until all its iterations finish, so the timing covers
            // all the work; each iteration writes only its own index, so no lock is needed.
            for (i2 = 0; i2 < liczbaPowtorzen; i2++)

                Parallel.For(0, tablica.Length, i
                    => wyniki[i] = obliczenia(tablica[i]));

            koniec = Environment.TickCount;

            Console.WriteLine("Obliczenia równoległe trwały " + (koniec - poczatek) + " ms.");

            przerywaniePetli();
        }



        static void przerywaniePetli()
        {
            Random r = new Random();
            long suma = 0;
            long licznik = 0;
            string s = "";
            // One lock object guards the shared Random, string and counters, because Random and
            // string appends are not thread-safe.
            object blokada = new object();

            Parallel.For(0, 10000, (i, stanPetli) =>
            {
                int liczba;
                lock (blokada)
                {
                    liczba = r.Next(7);
                }
                if (liczba == 0)
                {
                    lock (blokada)
                    {
                        s += "0 (Stop);";
                    }
                    // Stop prevents new iterations from starting, but iterations already running
                    // carry on, hence the IsStopped check below.
                    stanPetli.Stop();
                }
                if (stanPetli.IsStopped) return;
                if (liczba % 2 == 0)
                {
                    lock (blokada)
                    {
                        s += liczba + "; ";
                    }
                    obliczenia(liczba);
                    lock (blokada)
                    {
                        suma += liczba;
                        licznik++;
                    }
                }
                else
                    lock (blokada)
                    {
                        s += liczba + "; ";
                    }
            }
            );

            // The average falls back to 0 when no even number was counted, for example when the
            // first draw is 0, which avoids dividing by zero.
            Console.WriteLine("Wylosowane liczby: " + s +
              "\nLiczba pasujących liczb: " + licznik +
              "\nSuma: " + suma + "\nŚrednia: " + (licznik > 0 ? (double)suma / licznik : 0));
        }

    }
}
