/*
 * Builds a concert set list from song rows in a CSV file and orders the songs to maximize a summed
 * score. Each row gives a song's singer, instrument and tuning flags plus placement bonuses.
 * ScoreSongPair scores one song against the song before it at a given position, using the static
 * set-break indices and song count that ReadSongData must fill in first. GreedySearch builds a
 * first order by repeatedly taking a best-scoring next song, and ChooseOptimalSongs then swaps
 * random pairs, judging each swap by EvaluateSongList totals. Scoring writes each song's score and
 * can overwrite its guitar field, so the code that reads those fields rescores the order first.
 * WriteSetList writes the final order as padded text and fills set placeholders in an HTML
 * template.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SetListGenerator
{
    class SetListGenerator
    {
        /// <summary>
        /// One parsed CSV row plus the mutable scoring state (score, and a possibly substituted
        /// gtr) that each scoring pass rewrites for the order being tested.
        /// </summary>
        public class Song
        {
            public string title;
            /// <summary>
            /// The three vocal fields are checked in declaration order by SingerIndex, so if more
            /// than one is primary, the first one wins.
            /// </summary>
            public VocalAssignment paulVox;
            public VocalAssignment emVox;
            public VocalAssignment connorVox;
            /// <summary>
            /// Flags below are true when their CSV cell holds any non-blank text; ScoreSongPair
            /// uses them to excuse or trigger changeover penalties between consecutive songs.
            /// </summary>
            public bool drumIntro;
            public bool keysCanWait;
            public bool noKeysAtEnd;
            public bool guitarCanWait;
            public bool noGuitarAtEnd;
            public GuitarAssignment gtr;
            public BassTuning bassTuning;
            public bool noBassAtEnd;
            public bool bassCanWait;
            public double setOpenerBonus;       // Extra credit for being first song of set
            public double setCloserBonus;       // Extra credit for being last song of a set
            public double firstFiveSongsBonus;  // Extra credit for being in the first five songs overall
            public double lastThreeSongsBonus;  // Extra credit for being in the last three songs overall
            public double firstSetBonus;        // Extra credit for being in the first set
            public double secondSetBonus;       // Extra credit for being in the second set
            public double lastSetBonus;         // Extra credit for being in the last set


            /// <summary>
            /// Result of the latest ScoreSongPair call for this song, valid only for the order and
            /// position it was last scored at.
            /// </summary>
            public double score;
            /// <summary>
            /// True when ScoreSongPair replaced an "any" guitar with the previous song's guitar;
            /// the next scoring of this song undoes it before scoring again.
            /// </summary>
            public bool guitarSelected;

            /// <summary>
            /// Fields not set here keep C# defaults: false, 0.0, and the zero value of each enum.
            /// </summary>
            public Song()
            {
                title = "";
                drumIntro = false;
                keysCanWait = false;
                guitarCanWait = false;
                score = 0.0;
            }
        }

        /// <summary>
        /// Only values greater than zero take effect in every check below, so a break at 0 is
        /// ignored; both are set from SET_BREAK rows of the input.
        /// </summary>
        public static int SET_BREAK_INDEX_1 = -1;  // song index (start counting from 0) at which set 1 is broken.  Negative indicates set isn't broken.
        public static int SET_BREAK_INDEX_2 = -1;  // song index (start counting from 0) at which set 2 is broken.

        /// <summary>
        /// Must be set by ReadSongData before any scoring, since the closer and last-three bonuses
        /// compare positions against it.
        /// </summary>
        public static int N_SONGS = -1;           // Actual number of songs parsed from input file

        /// <summary>
        /// Each iteration evaluates the whole list twice, so run time grows with this count times
        /// the song count.
        /// </summary>
        public static int TOTAL_ITERATIONS = 5000000; // How many iterations of "end result improvement" to perform

        /// <summary>
        /// Indexed by the value SingerIndex returns (0 to 2).
        /// </summary>
        public static string[] SINGER_NAMES = new string[] {"Alex", "Blair", "Casey"};
        /// <summary>
        /// Indexed by casting a song's gtr enum to int in GuitarName.
        /// </summary>
        public static string[] GUITAR_NAMES = new string[] {"Strat", "Heavy", "Any"};

        // The columns appear in this order in the CSV input file that is given to this program as input.
        public enum SongDetailsColumns
        {
            COLUMN_TITLE,
            COLUMN_PAULVOX,
            COLUMN_EMVOX,
            COLUMN_CONNORVOX,
            COLUMN_DRUMINTRO,
            COLUMN_KEYSCANWAIT,
            COLUMN_NOKEYSATEND,
            COLUMN_GUITARCANWAIT,
            COLUMN_NOGUITARATEND,
            COLUMN_GUITAR,
            COLUMN_BASSTUNING,
            COLUMN_NOBASSATEND,
            COLUMN_BASSCANWAIT,
            COLUMN_SETOPENERBONUS,
            COLUMN_SETCLOSERBONUS,
            COLUMN_FIRSTFIVESONGSBONUS,
            COLUMN_LASTTHREESONGSBONUS,
            COLUMN_FIRSTSETBONUS,
            COLUMN_SECONDSETBONUS,
            COLUMN_LASTSETBONUS,
            /// <summary>
            /// As the enumerator after the twenty data columns, this has value 20 and serves as the
            /// exact column count ReadSongData requires per song row.
            /// </summary>
            COLUMN_NUMCOLUMNS
        };

        /// <summary>
        /// Exact, case-sensitive match: "x" and "1" both mean primary, "2" secondary, and anything
        /// else, including blank, is unknown.
        /// </summary>
        public static VocalAssignment str2va(string s)
        {
            if (s == "x")
                return VocalAssignment.VOCALASSIGNMENT_PRIMARY;

            if (s == "1")
                return VocalAssignment.VOCALASSIGNMENT_PRIMARY;

            if (s == "2")
                return VocalAssignment.VOCALASSIGNMENT_SECONDARY;

            return VocalAssignment.VOCALASSIGNMENT_UNKNOWN;
        }

        /// <summary>
        /// Only the first letter matters: "E", "e" or "Eb" give E; blank and every other text give
        /// D, so the parser never yields BASSTUNING_ANY.
        /// </summary>
        public static BassTuning str2bt(string s)
        {
            if (s.Length == 0)
                return BassTuning.BASSTUNING_D;

            // Special case.
            if (s.ToLower()[0] == 'e')
                return BassTuning.BASSTUNING_E;

            return BassTuning.BASSTUNING_D; 
        }


        /// <summary>
        /// "1", "2" and "3" map to strat, heavy and any; other text yields UNKNOWN, which counts as
        /// a distinct guitar in conflict checks rather than as "any".
        /// </summary>
        public static GuitarAssignment str2ga(string s)
        {
            if (s == "1")
                return GuitarAssignment.GUITARASSIGNMENT_STRAT;

            if (s == "2")
                return GuitarAssignment.GUITARASSIGNMENT_HEAVY;

            if (s == "3")
                return GuitarAssignment.GUITARASSIGNMENT_ANY;

            return GuitarAssignment.GUITARASSIGNMENT_UNKNOWN;
        }


        /// <summary>
        /// Opener penalties, charged only when a song starts a set (no previous song) but has a
        /// late keys or guitar entry or a drum intro.
        /// </summary>
        static double PENALTY_KEYSCANWAIT_SETSTART = 10.0;
        static double PENALTY_GUITARCANWAIT_SETSTART = 10.0;
        static double PENALTY_DRUMINTRO_SETSTART = 10.0;

        /// <summary>
        /// Changeover penalties, charged per song against the song just before it in the same set.
        /// </summary>
        static double PENALTY_SINGER_REPEAT = 10.0;
        static double PENALTY_GUITARCHANGE = 10.0;
        static double PENALTY_BASSRETUNE = 20.0;
        static double PENALTY_KEYSCONFLICT = 10.0;

        /// <summary>
        /// Charged once, on top of the individual penalties, if any conflict falls on positions 0
        /// to 2 of a set; a keys conflict at set position 1 costs 10 + 20 = 30.
        /// </summary>
        static double PENALTY_ANYCONFLICT_IN_FIRST_THREE_OF_A_SET = 20.0;


        /// <summary>
        /// Returns "none" when no vocal field is primary.
        /// </summary>
        public static string SingerName(Song s)
        {
            int index = SingerIndex(s);
            if (index == -1)
                return "none";

            return SINGER_NAMES[index];
        }

        /// <summary>
        /// Reads the current gtr, so after scoring an "any" song may print the guitar it inherited
        /// from the previous song.
        /// </summary>
        public static string GuitarName(Song s)
        {
            return GUITAR_NAMES[(int) s.gtr];
        }
        

        /// <summary>
        /// Accepts null, returning -1, so a set opener (no previous song) never matches a singer in
        /// the repeat check.
        /// </summary>
        public static int SingerIndex(Song s)
        {
            if (s == null)
                return -1;

            if (s.paulVox == VocalAssignment.VOCALASSIGNMENT_PRIMARY)
                return SINGERINDEX_PAUL;

            if (s.emVox == VocalAssignment.VOCALASSIGNMENT_PRIMARY)
                return SINGERINDEX_EMILY;

            if (s.connorVox == VocalAssignment.VOCALASSIGNMENT_PRIMARY)
                return SINGERINDEX_CONNOR;

            return -1;
        }

        public const int SINGERINDEX_PAUL = 0;
        public const int SINGERINDEX_EMILY = 1;
        public const int SINGERINDEX_CONNOR = 2;

        /// <summary>
        /// Orders ascending by score, for use with List.Sort.
        /// </summary>
        public static int CompareSongsByScore(Song s1, Song s2)
        {
            return s1.score.CompareTo(s2.score);
        }

        /// <summary>
        /// Scores song s as played at overall position index right after lastSong, where null means
        /// s opens a set. Example with breaks at 10 and 20 in 30 songs: index 12 gives set 1, set
        /// position 2; a keys conflict there costs 10, plus 20 for falling in the first three, and
        /// adding a second-set bonus of 5 gives -25.
        /// </summary>
        private static void ScoreSongPair(Song lastSong, Song s, int index)
        {
            // Scores start from zero each call, so a song's score never carries over between
            // positions or orders.
            s.score = 0.0;
            // A guitar picked for an "any" song by an earlier scoring holds only for that order.
            if (s.guitarSelected)
            {
                s.gtr = GuitarAssignment.GUITARASSIGNMENT_ANY;
                s.guitarSelected = false;
            }

            int indexInSet;
            int setNumber;

            // The later break is checked first so a position past both breaks lands in the last
            // set; with no break set, every song counts as set 0.
            if (SET_BREAK_INDEX_2 > 0 && index >= SET_BREAK_INDEX_2)
            {
                indexInSet = index - SET_BREAK_INDEX_2;
                setNumber = 2;
            }
            else if (SET_BREAK_INDEX_1 > 0 && index >= SET_BREAK_INDEX_1)
            {
                indexInSet = index - SET_BREAK_INDEX_1;
                setNumber = 1;
            }
            else
            {
                indexInSet = index;
                setNumber = 0;
            }
            
            // Apply some penalties if the song doesn't work as a set opener.
            if (lastSong == null && s.keysCanWait) s.score -= PENALTY_KEYSCANWAIT_SETSTART;
            if (lastSong == null && s.guitarCanWait) s.score -= PENALTY_GUITARCANWAIT_SETSTART;
            if (lastSong == null && s.drumIntro) s.score -= PENALTY_DRUMINTRO_SETSTART; 

            // Penalty for singer rotation
            int lastSingerIndex = SingerIndex(lastSong);
            // Two consecutive songs led by the same singer are penalized; songs with no primary
            // singer (-1) never are.
            int singerIndex = SingerIndex(s); 
            if (lastSingerIndex == singerIndex && singerIndex != -1)
                s.score -= PENALTY_SINGER_REPEAT;
            
            // Check key conflict.
            bool guitarConflict = false;
            bool bassConflict = false;
            bool keysConflict = false;
            // A keys conflict needs a previous song in the set, a current song that can neither
            // delay its keys nor cover with a drum intro, and a previous song that still has keys
            // at its end.
            if (lastSong != null && !s.keysCanWait && !s.drumIntro && !lastSong.noKeysAtEnd)
            {
                keysConflict = true;
                s.score -= PENALTY_KEYSCONFLICT;
            }

            GuitarAssignment lastGuitar;
            if (lastSong == null)
                lastGuitar = GuitarAssignment.GUITARASSIGNMENT_ANY;
            else
                lastGuitar = lastSong.gtr;

            // For a set opener lastGuitar is "any", and the "any" test short-circuits before
            // lastSong.noGuitarAtEnd is read, so a null lastSong is never dereferenced here.
            GuitarAssignment thisGuitar = s.gtr;

            // Check guitar conflict if guitar can't wait yet both songs have a designation (not assigned to "any").
            if (!s.guitarCanWait && lastGuitar != thisGuitar && lastGuitar != GuitarAssignment.GUITARASSIGNMENT_ANY
                && thisGuitar != GuitarAssignment.GUITARASSIGNMENT_ANY && !lastSong.noGuitarAtEnd)
            {
                guitarConflict = true;
                s.score -= PENALTY_GUITARCHANGE;
            }


            // The null case maps to "any" so the conflict test below stops before reading
            // lastSong.noBassAtEnd; parsed songs never carry "any" themselves.
            BassTuning lastBassTuning;
            if (lastSong == null)
                lastBassTuning = BassTuning.BASSTUNING_ANY;
            else
                lastBassTuning = lastSong.bassTuning;

            BassTuning thisBassTuning = s.bassTuning;

            // A retune is charged only if the current song cannot delay the bass, the tunings
            // differ, and the previous song still has bass at its end.
            if (!s.bassCanWait && lastBassTuning != thisBassTuning && lastBassTuning != BassTuning.BASSTUNING_ANY
                && thisBassTuning != BassTuning.BASSTUNING_ANY && !lastSong.noBassAtEnd)
            {
                bassConflict = true;
                s.score -= PENALTY_BASSRETUNE;
            }


            // Once guitar conflicts are assessed, assign guitars to "any only" songs so guitar can be in tune
            // for the next song.
            if (s.gtr == GuitarAssignment.GUITARASSIGNMENT_ANY && lastSong != null && lastSong.gtr != GuitarAssignment.GUITARASSIGNMENT_ANY)
            {
                // Done after the conflict checks, so this song is judged as "any" but the next
                // song sees the inherited guitar; a run of "any" songs thus carries one guitar
                // forward through the order.
                s.gtr = lastSong.gtr;
                s.guitarSelected = true;
            }

            // Add penalties within the set opener area (first three songs) for playability.
            if (indexInSet < 3)
            {
                // Set positions 0 to 2 take the extra penalty, whichever conflict occurred.
                if (guitarConflict || bassConflict || keysConflict)
                    s.score -= PENALTY_ANYCONFLICT_IN_FIRST_THREE_OF_A_SET;
            }

            // Add bonuses for set openers.
            if (indexInSet == 0)
                s.score += s.setOpenerBonus;

            // Add bonuses for set closers.
            if ((SET_BREAK_INDEX_1 > 0 && index == SET_BREAK_INDEX_1 - 1) ||
                (SET_BREAK_INDEX_2 > 0 && index == SET_BREAK_INDEX_2 - 1) ||
                index == N_SONGS - 1)
            {
                // A song gets the closer bonus at the position just before either active break or
                // at the last position overall.
                s.score += s.setCloserBonus;
            }

            // Add bonuses for placement within the overall show.
            if (index > (N_SONGS - 4))
                s.score += s.lastThreeSongsBonus;
            // The check above gives the last-three bonus for index > N_SONGS - 4, i.e. 27 to 29 in
            // a 30-song list; here positions 0 to 4 get the first-five bonus.
            if (index <= 4)
                s.score += s.firstFiveSongsBonus;

            // Add bonuses for placement within its set.
            if (setNumber == 0)
                s.score += s.firstSetBonus;
            else if (setNumber == 1)
                s.score += s.secondSetBonus;
            else
                s.score += s.lastSetBonus;
        }

        /// <summary>
        /// Requires a non-empty list: scores every remaining song as the follower of lastSong at
        /// this index and returns one of those tied for the top score.
        /// </summary>
        private static Song ChooseNextSong(List<Song> songs, Song lastSong, int index)
        {
            foreach (Song s in songs)
            {
                // Each candidate's gtr and guitarSelected are rewritten against lastSong here, and
                // unchosen songs keep that state until they are scored again.
                ScoreSongPair(lastSong, s, index);
            }

            songs.Sort(CompareSongsByScore);

            // Starting at negative infinity lets any real score, however negative, become the
            // maximum.
            double highestScore = double.NegativeInfinity;
            foreach (Song s in songs)
            {
                if (s.score > highestScore)
                    highestScore = s.score;
            }

            List<Song> optimalSongs = new List<Song>();

            foreach (Song s in songs)
            {
                // Ties use exact double equality; because penalties and typical bonuses are small
                // sums, equal totals do compare equal.
                if (s.score == highestScore)
                    optimalSongs.Add(s);
            }

            Console.WriteLine("Max score is {0}, shared by {1} songs", highestScore, optimalSongs.Count);

            // These songs share the highest scores, so they we can choose one at random.
            Random rand = new Random();
            // Picks uniformly among tied songs, so runs on the same input can produce different
            // greedy orders.
            int idx = rand.Next(0, optimalSongs.Count);
            Song selectedSong = optimalSongs[idx];

            return selectedSong;
        }

        /// <summary>
        /// Rescores every song in list order and returns the sum of their scores, leaving each
        /// song's score and guitar state matching this order.
        /// </summary>
        public static double EvaluateSongList(List<Song> songs)
        {
            Song lastSong = null;
            int index = 0;

            double totalScore = 0.0;
            
            // This loop is just intended to calculate a total score for a given song order.  The first song is given
            // a score for whatever would work well as a set opener.
            foreach (Song s in songs)
            {
                // Position 0 and each active break clear lastSong, so set openers are scored
                // without a predecessor.
                if ((SET_BREAK_INDEX_1 > 0 && index == SET_BREAK_INDEX_1) ||
                    (SET_BREAK_INDEX_2 > 0 && index == SET_BREAK_INDEX_2) ||
                    index == 0)
                {
                    lastSong = null;
                }

                // Songs are scored in order, so lastSong already holds its guitar as substituted
                // for this order when s reads it.
                ScoreSongPair(lastSong, s, index);
                totalScore += s.score;
                lastSong = s;
                index++;
            }

            return totalScore;
        }

        // Switches random songs in an attempt to increase the overall score metric.
        private static List<Song> ChooseOptimalSongs(List<Song> songs)
        {
            // Randomized local search that swaps two positions in place and keeps the swap by
            // chance according to whether the total rose, fell or stayed equal; it returns the
            // same list object it was given.
            int iterations = TOTAL_ITERATIONS;
            Random rand = new Random();

            int nSongs = songs.Count;

            int lastPrintVal = 0;

            // Used for various informational statistics
            int goodSwaps = 0;
            int badSwaps = 0;
            int equalScoreSwaps = 0;
            double p = 0.0;
            for (int i = 0; i < iterations; i++)
            {
                // Progress prints whenever the whole percent changes, every 50,000 iterations at
                // the default count; none prints at i = 0, so the divisions by i below never see
                // zero.
                int percentPrintVal = (int) Math.Floor(100.0 * ((double) i / iterations));
                if (percentPrintVal != lastPrintVal)
                {
                    Console.WriteLine("{0} percent done", (100.0 * i / iterations));
                    Console.WriteLine("{0} good swaps ({1}), {2} bad swaps ({3}), {4} equal swaps", goodSwaps, 
                        ((double) goodSwaps / i ), badSwaps, ((double) badSwaps / i), equalScoreSwaps );

                    double curScore = EvaluateSongList(songs);
                    Console.WriteLine("Current score: {0}\n", curScore);
                }
                lastPrintVal = percentPrintVal;

                // Pick two songs at random, and swap their order.
                int i1 = rand.Next(0, nSongs);
                int i2 = rand.Next(0, nSongs);

                // Equal positions would be a no-op swap, so the iteration is skipped without
                // evaluating.
                if (i1 == i2)
                {
                    continue;
                }

                // The old total is recomputed each iteration because evaluating the swapped order
                // overwrote every song's score and guitar state.
                double oldScore = EvaluateSongList(songs);
                Song temp = songs[i1];
                songs[i1] = songs[i2];
                songs[i2] = temp;

                double newScore = EvaluateSongList(songs);

                // A tie-scoring swap is kept with probability PROBABILITY_EQUAL_SWAP, letting the
                // order drift across equally scored arrangements.
                if (oldScore == newScore)
                {
                    p = rand.NextDouble();

                    if (p < PROBABILITY_EQUAL_SWAP)
                    {
                        equalScoreSwaps++;
                    }
                    else
                    {
                        // Swapping the same two positions again restores the previous order.
                        temp = songs[i1];
                        songs[i1] = songs[i2];
                        songs[i2] = temp;
                    }

                    continue;
                }

                // Keep the score swap if it's better, and discard it if it's worse.  Though, perhaps once in a while
                // we'll go down instead of up to get out of a local maximum...
                bool scoreIsBetter = newScore > oldScore;

                double prob_goodSwap;
                double prob_badSwap;

                // Near the end, use the final probabilities; before that, interpolate from the initial ones.
                double progress = (double) i / iterations; 
                if (progress > PROGRESS_AT_FINAL_PROBABILITIES)
                {
                    prob_goodSwap = FINAL_PROBABILITY_GOOD_SWAP;
                    prob_badSwap = FINAL_PROBABILITY_BAD_SWAP;
                }
                else
                {
                    // Linear interpolation from the initial to the final probability; with the
                    // constants below, progress 0.5 gives 0.95 + 0.5 × 0.05 = 0.975 for keeping an
                    // improvement, while a worse swap is kept with probability 0 throughout.
                    prob_goodSwap = (progress) * (FINAL_PROBABILITY_GOOD_SWAP - INITIAL_PROBABILITY_GOOD_SWAP) + INITIAL_PROBABILITY_GOOD_SWAP;
                    prob_badSwap = (progress) * (FINAL_PROBABILITY_BAD_SWAP - INITIAL_PROBABILITY_BAD_SWAP) + INITIAL_PROBABILITY_BAD_SWAP;

                }

                p = rand.NextDouble();
                bool changed = false;
                if (scoreIsBetter)
                {
                    if (p < prob_goodSwap)
                    {
                        goodSwaps++;
                        changed = true;
                    }
                }
                else 
                {
                    if (p < prob_badSwap)
                    {
                        badSwaps++;
                        changed = true;
                    }
                }

                // A rejected swap is undone; song scores still reflect the rejected order until
                // the next EvaluateSongList call.
                if (!changed)
                {
                    temp = songs[i1];
                    songs[i1] = songs[i2];
                    songs[i2] = temp;
                }
            }

            return songs;
        }
        /// <summary>
        /// With both bad-swap probabilities at zero, a worse order is never kept, and improvements
        /// are kept at 0.95 to about 0.995, then at 1.0 past 90 percent progress.
        /// </summary>
        public const double INITIAL_PROBABILITY_GOOD_SWAP = 0.95;
        public const double FINAL_PROBABILITY_GOOD_SWAP = 1.0;
        public const double INITIAL_PROBABILITY_BAD_SWAP = 0.0;
        public const double FINAL_PROBABILITY_BAD_SWAP = 0.0;

        public const double PROGRESS_AT_FINAL_PROBABILITIES = 0.9;

        /// <summary>
        /// Chance of keeping a swap that leaves the total unchanged.
        /// </summary>
        public const double PROBABILITY_EQUAL_SWAP = 0.5;

        /// <summary>
        /// Consumes its argument: each pick is removed from songs, which ends empty, and the picks
        /// are returned in play order.
        /// </summary>
        public static List<Song> GreedySearch(List<Song> songs)
        {
            List<Song> orderedSongs = new List<Song>();
            Song lastSong = null;

            int index = 0;
            while (songs.Count > 0)
            {
                // At position 0 and at each active break the next pick is scored as a set opener.
                if (index == 0 || (SET_BREAK_INDEX_1 > 0 && index == SET_BREAK_INDEX_1) ||
                    (SET_BREAK_INDEX_2 > 0 && index == SET_BREAK_INDEX_2))
                {
                    lastSong = null;
                    if (index != 0)
                    {
                        Console.WriteLine("Set break...");
                    }
                }

                // The chosen song keeps the guitar it inherited during this scoring, so the
                // following picks compare against that guitar.
                Song selectedSong = ChooseNextSong(songs, lastSong, index);
                orderedSongs.Add(selectedSong);
                songs.Remove(selectedSong);
                lastSong = selectedSong;
                index++;
            }

            return orderedSongs;
        }

        /// <summary>
        /// Returns the parsed songs, or null if any song row has the wrong column count or any step
        /// throws. Reading also sets N_SONGS and the set-break statics.
        /// </summary>
        private static List<Song> ReadSongData()
        {
            List<Song> songs = new List<Song>();

            try
            {
                // The input is copied over any existing temporary file, and only the copy is read.
                File.Copy(INPUT_FILE, TMP_CSV_FILE, true);
                using var reader = new StreamReader(TMP_CSV_FILE);
                // Counts every physical line, blank ones included, so only the very first line is
                // skipped as the header.
                int lineNum = -1;
                string line = null;
                while (true)
                {
                    line = reader.ReadLine();
                    if (line == null)
                        break;

                    lineNum++;

                    // Skip header row
                    if (lineNum == 0)
                        continue;

                    line = line.Trim();

                    // Skip blank lines
                    if (line.Length == 0)
                        continue;

                    // A row starting with END stops parsing; later rows are ignored.
                    if (line.StartsWith("END"))
                        break;

                    char[] delims = { ',' };

                    // A plain comma split with no quote handling, so a comma inside a title
                    // changes the column count and the row is rejected.
                    string[] columns = line.Split(delims);

                    // Special case for handling breaking the songs into sets.
                    if (line.StartsWith("SET_BREAK"))
                    {
                        List<string> tokens = new List<string>();
                        for (int i = 0; i < columns.Length; i++)
                        {
                            if (columns[i].Length == 0)
                                continue;

                            tokens.Add(columns[i]);
                        }

                        // Empty cells are dropped first, so "SET_BREAK,0,12,,," gives tokens
                        // SET_BREAK, 0, 12 and sets SET_BREAK_INDEX_1 to 12; too few tokens or
                        // non-numbers throw and end parsing.
                        int setNum = int.Parse(tokens[1]);
                        int indexNum = int.Parse(tokens[2]);
                        
                        Console.WriteLine("Breaking set {0} at index {1}", setNum, indexNum);

                        // Set number 0 sets the first break and 1 the second; other set numbers
                        // are ignored. The index is a position in the final order, not a file row.
                        if (setNum == 0)
                            SET_BREAK_INDEX_1 = indexNum;
                        else if (setNum == 1)
                            SET_BREAK_INDEX_2 = indexNum;
                        
                        continue;
                    }

                    // Checked before reading any field, so one malformed song row makes the whole
                    // read fail.
                    if (columns.Length != (int)SongDetailsColumns.COLUMN_NUMCOLUMNS)
                    {
                        Console.WriteLine("Illegal line: {0}", line);
                        return null;
                    }

                    Song s = new Song();
                    s.title = columns[(int)SongDetailsColumns.COLUMN_TITLE].Trim();
                    // A row with the right column count but a blank title is skipped silently.
                    if (s.title.Length == 0)
                        continue;

                    s.paulVox = str2va(columns[(int)SongDetailsColumns.COLUMN_PAULVOX].Trim());
                    s.emVox = str2va(columns[(int)SongDetailsColumns.COLUMN_EMVOX].Trim());
                    s.connorVox = str2va(columns[(int)SongDetailsColumns.COLUMN_CONNORVOX].Trim());
                    s.drumIntro = columns[(int)SongDetailsColumns.COLUMN_DRUMINTRO].Trim().Length > 0;
                    s.keysCanWait = columns[(int)SongDetailsColumns.COLUMN_KEYSCANWAIT].Trim().Length > 0;
                    s.noKeysAtEnd = columns[(int)SongDetailsColumns.COLUMN_NOKEYSATEND].Trim().Length > 0;
                    s.guitarCanWait = columns[(int)SongDetailsColumns.COLUMN_GUITARCANWAIT].Trim().Length > 0;
                    s.noGuitarAtEnd = columns[(int)SongDetailsColumns.COLUMN_NOGUITARATEND].Trim().Length > 0;
                    s.gtr = str2ga(columns[(int)SongDetailsColumns.COLUMN_GUITAR].Trim());
                    
                    s.bassTuning = str2bt(columns[(int)SongDetailsColumns.COLUMN_BASSTUNING].Trim());
                    s.noBassAtEnd = columns[(int)SongDetailsColumns.COLUMN_NOBASSATEND].Trim().Length > 0;
                    s.bassCanWait = columns[(int)SongDetailsColumns.COLUMN_BASSCANWAIT].Trim().Length > 0;

                    // Get extra credits into each song based on where the song sits in the show order.
                    // Allows songs to be manually adjusted up or down based on qualitative feedback.
                    s.setOpenerBonus = columns[(int)SongDetailsColumns.COLUMN_SETOPENERBONUS].Trim().Length == 0 ? 0 : double.Parse(columns[(int)SongDetailsColumns.COLUMN_SETOPENERBONUS]);
                    // Blank bonus cells count as 0, other cells are parsed as doubles using the
                    // current culture, and a parse failure throws into the handler below, failing
                    // the whole read.
                    s.setCloserBonus = columns[(int)SongDetailsColumns.COLUMN_SETCLOSERBONUS].Trim().Length == 0 ? 0 : double.Parse(columns[(int)SongDetailsColumns.COLUMN_SETCLOSERBONUS]);
                    s.firstFiveSongsBonus = columns[(int)SongDetailsColumns.COLUMN_FIRSTFIVESONGSBONUS].Trim().Length == 0 ? 0 : double.Parse(columns[(int)SongDetailsColumns.COLUMN_FIRSTFIVESONGSBONUS]);
                    s.lastThreeSongsBonus = columns[(int)SongDetailsColumns.COLUMN_LASTTHREESONGSBONUS].Trim().Length == 0 ? 0 : double.Parse(columns[(int)SongDetailsColumns.COLUMN_LASTTHREESONGSBONUS]);
                    s.firstSetBonus = columns[(int)SongDetailsColumns.COLUMN_FIRSTSETBONUS].Trim().Length == 0 ? 0 : double.Parse(columns[(int)SongDetailsColumns.COLUMN_FIRSTSETBONUS]);
                    s.secondSetBonus = columns[(int)SongDetailsColumns.COLUMN_SECONDSETBONUS].Trim().Length == 0 ? 0 : double.Parse(columns[(int)SongDetailsColumns.COLUMN_SECONDSETBONUS]);
                    s.lastSetBonus = columns[(int)SongDetailsColumns.COLUMN_LASTSETBONUS].Trim().Length == 0 ? 0 : double.Parse(columns[(int)SongDetailsColumns.COLUMN_LASTSETBONUS]);
                    songs.Add(s);
                }

                // Counts only accepted song rows; SET_BREAK, blank and skipped rows are not
                // included.
                N_SONGS = songs.Count;
                Console.WriteLine("Parsed {0} songs, breaking at {1} and {2}", N_SONGS, SET_BREAK_INDEX_1, SET_BREAK_INDEX_2);
                reader.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("Error processing file: {0}", e.ToString());
                return null; 
            }

            Console.WriteLine("Parsed {0} songs", songs.Count);
            return songs;
        }

        /// <summary>
        /// All paths are relative to the working directory.
        /// </summary>
        public const string INPUT_FILE = "song details.csv";
        public const string TMP_CSV_FILE = "tmp.csv";
        public const string OUTPUT_TEXT_FILE = "setlist.txt";
        public const string OUTPUT_HTML_FILE = "setlist.html";
        public const string INPUT_HTML_TEMPLATE = "template.html";

        /// <summary>
        /// The HTML template must contain this marker followed by 1, 2 or 3 at the places where
        /// each set's songs go.
        /// </summary>
        public const string SETMARKER = "SETCONTENT";

        /// <summary>
        /// Greedy ordering first, then random-swap refinement of that order.
        /// </summary>
        private static List<Song> SortSongs(List<Song> songs)
        {
            // Create a "next song" greedy search
            List<Song> orderedSongs = GreedySearch(songs);

            // Now make some perturbations
            orderedSongs = ChooseOptimalSongs(orderedSongs);
            
            return orderedSongs;
        }

        /// <summary>
        /// Writes the order as aligned text to OUTPUT_TEXT_FILE and as one paragraph per song into
        /// the HTML template, saved as OUTPUT_HTML_FILE; errors are printed with the current song
        /// title, not thrown.
        /// </summary>
        private static void WriteSetList(List<Song> songs)
        {
            Song curSong = null;
            try
            {
                using var writer = new StreamWriter(OUTPUT_TEXT_FILE);

                // Load html template from file.
                string htmlTemplate = File.ReadAllText(INPUT_HTML_TEMPLATE);
                string setContent = "";
                string currentTag = "";

                int index = 0;

                // For readability of output
                Song lastSong = null;

                // Print total score for the entire song list.
                double score = EvaluateSongList(songs);
                // The total comes from a fresh evaluation, which also resets every song's score
                // and guitar to match this order before the rows below are written.
                writer.WriteLine("Total score: {0}\n", score);

                foreach (Song s in songs)
                {
                    curSong = s;
                    // A blank line separates sets in the text output, and lastSong is cleared so
                    // no conflict is reported across a break.
                    if (index == 0 || (SET_BREAK_INDEX_1 > 0 && index == SET_BREAK_INDEX_1) ||
                        (SET_BREAK_INDEX_2 > 0 && index == SET_BREAK_INDEX_2))
                    {
                        Console.WriteLine("");
                        writer.WriteLine("");
                        lastSong = null;
                    }

                    if (SET_BREAK_INDEX_1 > 0 && index == SET_BREAK_INDEX_1 || SET_BREAK_INDEX_2 > 0 && index == SET_BREAK_INDEX_2)
                    {
                        // Songs collected since the previous break replace SETCONTENT1 at the
                        // first break and SETCONTENT2 at the second.
                        currentTag = SETMARKER + (index == SET_BREAK_INDEX_1 ? "1" : "2");
                        htmlTemplate = htmlTemplate.Replace(currentTag, setContent);
                        setContent = "";
                    }

                    string html = "<p class=\"song\">";
                    string singer = SingerName(s);
                    string gtr = GuitarName(s);
                    html += s.title;
                    // The singer suffix is omitted for singer index 1 and for songs with no
                    // primary singer.
                    if (SingerIndex(s) != SINGERINDEX_EMILY && SingerIndex(s) != -1)
                   { 
                       html += " (" + singer + ")";
                    }
                    Console.WriteLine("Writing song {0}", s.title);
                    // Left-aligned fixed widths: 30 for the title, 10 each for singer and guitar,
                    // 5 for the score.
                    writer.Write("{0,-30}", s.title);
                    writer.Write("{0,-10}", singer);
                    writer.Write("{0,-10}", gtr);
                    writer.Write("{0,-5}", s.score);

                    if (s.guitarSelected)
                    {
                        writer.Write(" (guitar selected)");
                    }

                    // These three checks repeat the conflict rules of ScoreSongPair so the output
                    // marks the conflicts that were charged, with the short tags kc, gc and bc in
                    // the HTML.
                    if (lastSong != null && !s.keysCanWait && !s.drumIntro && !lastSong.noKeysAtEnd)
                    {
                        writer.Write(" (keys conflict)");
                        html += " (kc)";
                    }

                    if (lastSong != null && !s.guitarCanWait && s.gtr != lastSong.gtr && s.gtr != GuitarAssignment.GUITARASSIGNMENT_ANY
                        && lastSong.gtr != GuitarAssignment.GUITARASSIGNMENT_ANY && !lastSong.noGuitarAtEnd)
                    {
                        writer.Write(" (guitar conflict)");
                        html += " (gc)";
                    }

                    if (lastSong != null && !s.bassCanWait && s.bassTuning != lastSong.bassTuning && s.bassTuning != BassTuning.BASSTUNING_ANY 
                        && lastSong.bassTuning != BassTuning.BASSTUNING_ANY && !lastSong.noBassAtEnd)
                    {
                        writer.Write(" (bass retune)");
                        html += " (bc)";
                    }


                    lastSong = s;
                    writer.WriteLine("");
                    html += "</p>";
                    html += "\n";
                    setContent += html;

                    index++;
                }

                writer.Close();

                // The last set list always remains in the HTML file, so populate it.
                currentTag = SETMARKER + "3";
                // Songs after the last active break go to SETCONTENT3, whether the list has one,
                // two or three sets.
                htmlTemplate = htmlTemplate.Replace(currentTag, setContent);
                setContent = "";

                File.WriteAllText(OUTPUT_HTML_FILE, htmlTemplate );
            }
            catch (Exception e)
            {
                // curSong names the last song started, or "null" if the failure came before the
                // first song.
                Console.WriteLine("Error at song {0} writing file: {1}", curSong == null? "null" : curSong.title, e.ToString());
                return;
            }

            Console.WriteLine("Done writing set list...");
            return;
        }
        
        /// <summary>
        /// Reads, orders and writes in that order; a failed read ends the run before any output
        /// file is written.
        /// </summary>
        private static void Main(string[] args)
        {
            List<Song> songs = ReadSongData();
            if (songs == null)
                return;
            List<Song> outputSongList = SortSongs(songs);
            WriteSetList(outputSongList);
        }
    }
}
