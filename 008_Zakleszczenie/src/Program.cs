/*
 * Runs two money transfers at once between the same two accounts on thread-pool tasks and logs
 * each step. Each transfer locks the payer account, pauses, then locks the receiver before moving
 * the amount. Because the tasks run in opposite directions, each typically holds one account while
 * waiting for the other, and the console stays open meanwhile.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Zakleszczenie
{
    class Program
    {
        static void Main(string[] args)
        {
            // The id is used only to label log lines.
            var konto1 = new Konto(100, 1);
            var konto2 = new Konto(150, 2);

            // Takes object because StartNew passes its state argument this way; a state of any
            // other type becomes null and throws.
            Action<object> wykonajPrzelew = (object parametr) =>
            {
                var polecenie = parametr as PoleceniePrzelewu;
                if (polecenie == null) throw new ArgumentNullException("Brak polecenia przelewu");
                Konto.Przelew(polecenie.KontoPłatnika, polecenie.KontoOdbiorcy, polecenie.Kwota);
            };
        
            Task t = Task.Factory.StartNew(wykonajPrzelew, new PoleceniePrzelewu { KontoPłatnika = konto1, KontoOdbiorcy = konto2, Kwota = 50 });
            // Reverses t: konto2 pays konto1, so its first lock is the second lock of t.
            Task t2 = Task.Factory.StartNew(wykonajPrzelew, new PoleceniePrzelewu { KontoPłatnika = konto2, KontoOdbiorcy = konto1, Kwota = 10 });

            // Keeps Main alive, since pool threads are background threads and would end with the
            // process.
            Console.ReadLine();
        }

        class PoleceniePrzelewu
        {
            public Konto KontoPłatnika;
            public Konto KontoOdbiorcy;
            public decimal Kwota;
        }

        private class Konto
        {
            private decimal saldo;
            private int id;
            
            public Konto(decimal saldoPoczatkowe, int id)
            {
                saldo = saldoPoczatkowe;
                this.id = id;
            }

            public void Wypłata(decimal kwota)
            {
                saldo -= kwota;
            }

            public void Wpłata(decimal kwota)
            {
                saldo += kwota;
            }

            public static void Przelew(Konto kontoPłatnika, Konto kontoOdbiorcy, decimal kwota)
            {
                // Compares references, so two distinct Konto objects with the same id still pass.
                if (kontoOdbiorcy == kontoPłatnika) throw new ArgumentException("Nie możliwe jest wykonanie przelewu na to samo konto");
                Console.WriteLine("Przygotowanie do przelewu z konta {0} na konto {1} kwoty {2}.", kontoPłatnika.id, kontoOdbiorcy.id, kwota);
                Console.WriteLine("Salda przed przelewem: konto {0} - saldo {1}, konto {2} - saldo {3}", kontoPłatnika.id, kontoPłatnika.saldo, kontoOdbiorcy.id, kontoOdbiorcy.saldo);
                // Locks are taken payer first, so the lock order follows the argument order.
                lock (kontoPłatnika)
                {
                    Console.WriteLine("Dostęp do konta płatnika {0} zarezerwowany", kontoPłatnika.id);
                    // The pause lets the other task take its first lock before this one requests
                    // the second.
                    Thread.Sleep(100);
                    //rezerwacja zasobów konta odbiorcy
                    lock (kontoOdbiorcy)
                    {
                        Console.WriteLine("Dostęp do konta odbiorcy {0} zarezerwowany", kontoOdbiorcy.id);

                        kontoPłatnika.Wypłata(kwota);
                        kontoOdbiorcy.Wpłata(kwota);
                    }
                    Console.WriteLine("Dostęp do konta odbiorcy {0} zwolniony", kontoOdbiorcy.id);
                }
                Console.WriteLine("Dostęp do konta płatnika {0} zwolniony", kontoPłatnika.id);
                Console.WriteLine("Wykonany został przelew z konta {0} na konto {1} kwoty {2}.", kontoPłatnika.id, kontoOdbiorcy.id, kwota);
                // Balances are read after both locks are released.
                Console.WriteLine("Salda po przelewie: konto {0} - saldo {1}, konto {2} - saldo {3}", kontoPłatnika.id, kontoPłatnika.saldo, kontoOdbiorcy.id, kontoOdbiorcy.saldo);
            }
        }
    }
}
