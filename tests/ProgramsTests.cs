/*
 * Each test starts one built program through ProgramRun, waits on what it prints, sends keys where
 * the program waits for them, and checks the exit code and the shape of the output. Programs that
 * read single keys run in a terminal from script, where Enter is sent as a carriage return and
 * carriage returns are stripped from Output, so expected text uses plain \n. HoldsFromEnterToEnter
 * holds the checks shared by the two programs that pause a pass on Enter and end on Esc.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tests
{
    // One class, so the programs run one at a time and none slows another's timing.
    public class ProgramsTests
    {
        [Fact]
        public void ThreadStatic_each_thread_counts_in_its_own_copy()
        {
            using var run = new ProgramRun("001_ThreadStatic", "ThreadStatic");
            // Enter goes only after all four thread lines are out, so the closing line is the last
            // one.
            run.WaitFor(_ => run.Count("Wątek: ") == 4);
            run.Send("\n");
            Assert.Equal(0, run.WaitForExit());

            var lines = run.Lines;
            // Every line but the last must match; one that does not leaves empty groups and
            // int.Parse throws.
            var counts = lines.SkipLast(1)
                .Select(line => Regex.Match(line, @"^Wątek: (\d+), licznik=(\d+)$"))
                .Select(m => (thread: m.Groups[1].Value, value: int.Parse(m.Groups[2].Value))).ToList();
            Assert.Equal(4, counts.Count);
            // Each thread's values must run 1, 2, … in printed order; a thread seen twice must
            // show 1 then 2.
            foreach (var thread in counts.GroupBy(c => c.thread))
                Assert.Equal(Enumerable.Range(1, thread.Count()), thread.Select(c => c.value));
            Assert.Equal("Koniec, licznik=0", lines.Last());
        }

        [Fact]
        public void Zadanie_3_calls_into_the_synchronized_object_never_overlap()
        {
            using var run = new ProgramRun("002_Zadanie3", "Zadanie_3");
            Assert.Equal(0, run.WaitForExit());

            var lines = run.Lines;
            // Three pairs: each Początek line must be followed at once by Koniec with the same id,
            // so no call starts while another is still inside.
            Assert.Equal(6, lines.Length);
            for (int i = 0; i < 6; i += 2)
            {
                var id = Regex.Match(lines[i], @"^Początek: (\d+)$").Groups[1].Value;
                Assert.NotEmpty(id);
                Assert.Equal("Koniec: " + id, lines[i + 1]);
            }
        }

        [Fact]
        public void BarrierDemo_prints_one_digit_a_phase()
        {
            using var run = new ProgramRun("003_BarrierDemo", "BarrierDemo");
            run.WaitFor("9999999999\n");
            run.Send("\n");
            Assert.Equal(0, run.WaitForExit());

            // Ten lines, "0000000000" to "9999999999"; a line out of order or with mixed digits
            // fails.
            Assert.Equal(Enumerable.Range(0, 10).Select(d => new string((char)('0' + d), 10)), run.Lines);
        }

        [Fact]
        public void MutexDemo_holds_the_mutex_from_Enter_to_Enter()
        {
            using var run = new ProgramRun("005_MutexDemo", "MutexDemo", terminal: true);
            run.WaitFor("[]");
            // A key other than Enter must not hold a pass: two more "]" must come and no
            // "wstrzymany" message.
            run.Send("x");
            int passes = run.Count("]");
            run.WaitFor(_ => run.Count("]") >= passes + 2);
            Assert.DoesNotContain("wstrzymany", run.Output);

            HoldsFromEnterToEnter(run);
        }

        [Fact]
        public void ParallelForDemo_counts_only_what_came_before_the_stop()
        {
            using var run = new ProgramRun("006_ParallelForDemo", "ParallelForDemo");
            Assert.Equal(0, run.WaitForExit());

            var output = run.Output;
            Assert.Matches(@"Obliczenia sekwencyjne trwały -?\d+ ms\.", output);
            Assert.Matches(@"Obliczenia równoległe trwały -?\d+ ms\.", output);
            var drawn = Regex.Match(output, "Wylosowane liczby: (.*)").Groups[1].Value;
            Assert.Contains("0 (Stop)", drawn);
            // Only numbers followed by "; " are taken, then zeros and odd ones dropped; "4; 7; 2;
            // 0 (Stop)" gives 4 and 2, so the count must be 2 and the sum 6.
            var counted = Regex.Matches(drawn, @"(\d+); ").Select(m => int.Parse(m.Groups[1].Value))
                .Where(n => n != 0 && n % 2 == 0).ToList();
            Assert.Contains("Liczba pasujących liczb: " + counted.Count + "\n", output);
            Assert.Contains("Suma: " + counted.Sum() + "\n", output);
        }

        [Fact]
        public void SemaphoreDemo_lets_in_one_thread_a_processor()
        {
            using var run = new ProgramRun("007_SemaphoreDemo", "SemaphoreDemo", terminal: true);
            int n = Environment.ProcessorCount;
            run.WaitFor("[" + (n - 1) + "]");
            Assert.Contains("Ile wątków może być jednocześnie w sekcji krytycznej: " + n + "\n", run.Output);

            // The value stands last before each "]", after the message in the held pass.
            var passes = Regex.Matches(HoldsFromEnterToEnter(run), @"([^\s\[]*)\]");
            // With 4 processors every captured value must be "3".
            Assert.All(passes, pass => Assert.Equal((n - 1).ToString(), pass.Groups[1].Value));
        }

        [Fact]
        public void Zakleszczenie_the_two_transfers_deadlock()
        {
            using var run = new ProgramRun("008_Zakleszczenie", "Zakleszczenie");
            run.WaitFor(o => o.Contains("Dostęp do konta płatnika 1 zarezerwowany")
                          && o.Contains("Dostęp do konta płatnika 2 zarezerwowany"));
            // Three seconds with neither transfer going further shows each thread stuck holding
            // one account.
            Thread.Sleep(3000);
            Assert.DoesNotContain("Dostęp do konta odbiorcy", run.Output);
            Assert.DoesNotContain("Wykonany został przelew", run.Output);
            run.Send("\n");
            Assert.Equal(0, run.WaitForExit());
        }

        /// <summary>
        /// Enter stops a pass inside the section, no "]" follows until the second Enter, and Esc
        /// then ends the program; returns all it printed.
        /// </summary>
        static string HoldsFromEnterToEnter(ProgramRun run)
        {
            run.Send("\r");
            // Counts the "]" printed by the time the held message appears; 2.5 s later the count
            // must not have grown.
            int passes = run.WaitFor("wstrzymany w sekcji krytycznej").Count(c => c == ']');
            Thread.Sleep(2500);
            Assert.Equal(passes, run.Count("]"));
            // The second Enter releases the pass, and one more "]" shows it left the section.
            run.Send("\r");
            run.WaitFor(_ => run.Count("]") > passes);
            // Esc ends the program, which must exit with 0 and print Koniec after an empty line.
            run.Send("\x1b");
            Assert.Equal(0, run.WaitForExit());
            Assert.EndsWith("\n\nKoniec.\n", run.Output);
            return run.Output;
        }
    }
}
