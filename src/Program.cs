/*
 * Reads a CSV of songs and set-break rows, orders the songs into a set list, and writes a padded
 * text report and an HTML page built from a template. Ordering has two phases. A greedy pass
 * picks, for each position, the best-scoring remaining song given the one before it. A random-swap
 * search then keeps swaps that raise the total from EvaluateSongList. Both phases score through
 * ScoreSongPair, which rewrites each song's score and can change its guitar in place. ReadSongData
 * sets the static break indexes and N_SONGS, and this must happen before any scoring, because the
 * position and set bonuses read them.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SetListGenerator
{
    class Program
    {
        /// <summary>
        /// Only a copy of the input, at TMP_CSV_FILE, is read; both output files are overwritten on
        /// each run.
        /// </summary>
        public const string INPUT_FILE = "song details.csv";
        public const string TMP_CSV_FILE = "tmp.csv";
        public const string OUTPUT_TEXT_FILE = "setlist.txt";
        public const string OUTPUT_HTML_FILE = "setlist.html";
        public const string INPUT_HTML_TEMPLATE = "template.html";
        /// <summary>
        /// Each value is the zero-based position of a field in a song row, and COLUMN_NUMCOLUMNS
        /// (20) is the field count that every song row must match exactly.
        /// </summary>
        public enum SongDetailsColumns { COLUMN_TITLE=0, COLUMN_PAULVOX, COLUMN_EMVOX, COLUMN_CONNORVOX, COLUMN_DRUMINTRO, COLUMN_KEYSCANWAIT, COLUMN_NOKEYSATEND, COLUMN_GUITARCANWAIT, COLUMN_NOGUITARATEND, COLUMN_GUITAR, COLUMN_BASSTUNING, COLUMN_NOBASSATEND, COLUMN_BASSCANWAIT, COLUMN_SETOPENERBONUS, COLUMN_SETCLOSERBONUS, COLUMN_FIRSTFIVESONGSBONUS, COLUMN_LASTTHREESONGSBONUS, COLUMN_FIRSTSETBONUS, COLUMN_SECONDSETBONUS, COLUMN_LASTSETBONUS, COLUMN_NUMCOLUMNS };
        /// <summary>
        /// Index in the final list where the next set starts, or -1 for no break. Every check
        /// requires a value above 0, so a break at 0 is ignored as well.
        /// </summary>
        public static int SET_BREAK_INDEX_1 = -1;
        public static int SET_BREAK_INDEX_2 = -1;
        /// <summary>
        /// Set after parsing to the number of song rows kept; the closer and last-three bonuses
        /// compare positions against it.
        /// </summary>
        public static int N_SONGS = -1;
        /// <summary>
        /// Each attempt with two different indexes scores the whole list twice.
        /// </summary>
        public static int TOTAL_ITERATIONS = 5000000;
        /// <summary>
        /// Indexed by the value SingerIndex returns, so this order must match the SINGERINDEX_
        /// constants.
        /// </summary>
        public static string[] SINGER_NAMES = { "Sam", "Dana", "Riley" };
        /// <summary>
        /// Indexed by the GuitarAssignment value cast to int, so the order follows that enum.
        /// </summary>
        public static string[] GUITAR_NAMES = { "Strat", "Heavy", "Any" };
        /// <summary>
        /// Template placeholders are this marker followed by 1, 2 or 3, one for each set.
        /// </summary>
        public const string SETMARKER = "SETCONTENT";
        public const int SINGERINDEX_PAUL = 0;
        public const int SINGERINDEX_EMILY = 1;
        public const int SINGERINDEX_CONNOR = 2;
        /// <summary>
        /// Weights subtracted in ScoreSongPair. CSV bonuses are added on the same scale, so a bonus
        /// of 10 offsets one of these penalties.
        /// </summary>
        private static double PENALTY_KEYSCANWAIT_SETSTART = 10;
        private static double PENALTY_GUITARCANWAIT_SETSTART = 10;
        private static double PENALTY_DRUMINTRO_SETSTART = 10;
        private static double PENALTY_SINGER_REPEAT = 10;
        private static double PENALTY_GUITARCHANGE = 10;
        private static double PENALTY_BASSRETUNE = 20;
        private static double PENALTY_KEYSCONFLICT = 10;
        private static double PENALTY_ANYCONFLICT_IN_FIRST_THREE_OF_A_SET = 20;

        /// <summary>
        /// Matches case-sensitively: x or 1 give primary, 2 gives secondary, and anything else,
        /// including an empty cell, gives unknown; NONE is never returned.
        /// </summary>
        public static VocalAssignment str2va(string s)
        {
            if (s == "x") return VocalAssignment.VOCALASSIGNMENT_PRIMARY;
            if (s == "1") return VocalAssignment.VOCALASSIGNMENT_PRIMARY;
            if (s == "2") return VocalAssignment.VOCALASSIGNMENT_SECONDARY;
            return VocalAssignment.VOCALASSIGNMENT_UNKNOWN;
        }
        /// <summary>
        /// An empty string, or one not starting with e or E, yields D, so parsed songs are only
        /// ever D or E; ANY is used only in ScoreSongPair when there is no previous song.
        /// </summary>
        public static BassTuning str2bt(string s)
        {
            if (s.Length == 0) return BassTuning.BASSTUNING_D;
            if (s.ToLower()[0] == 'e') return BassTuning.BASSTUNING_E;
            return BassTuning.BASSTUNING_D;
        }
        /// <summary>
        /// Codes 1, 2 and 3 map to the first three guitar values; anything else becomes UNKNOWN.
        /// </summary>
        public static GuitarAssignment str2ga(string s)
        {
            if (s == "1") return GuitarAssignment.GUITARASSIGNMENT_STRAT;
            if (s == "2") return GuitarAssignment.GUITARASSIGNMENT_HEAVY;
            if (s == "3") return GuitarAssignment.GUITARASSIGNMENT_ANY;
            return GuitarAssignment.GUITARASSIGNMENT_UNKNOWN;
        }
        /// <summary>
        /// Returns none when no vocal column is marked primary.
        /// </summary>
        public static string SingerName(Song s)
        {
            int singerIndex = SingerIndex(s);
            if (singerIndex == -1) return "none";
            return SINGER_NAMES[singerIndex];
        }
        public static string GuitarName(Song s)
        {
            return GUITAR_NAMES[(int)s.gtr];
        }
        /// <summary>
        /// Checks the three vocal fields in order and returns the first one marked primary, so a
        /// song with two primaries counts as the earlier; secondary marks are ignored. Null, which
        /// is passed for a set opener's predecessor, yields -1.
        /// </summary>
        public static int SingerIndex(Song s)
        {
            if (s == null) return -1;
            if (s.paulVox == VocalAssignment.VOCALASSIGNMENT_PRIMARY) return SINGERINDEX_PAUL;
            if (s.emVox == VocalAssignment.VOCALASSIGNMENT_PRIMARY) return SINGERINDEX_EMILY;
            if (s.connorVox == VocalAssignment.VOCALASSIGNMENT_PRIMARY) return SINGERINDEX_CONNOR;
            return -1;
        }
        /// <summary>
        /// Ascending comparison for List.Sort, so the highest score ends up last.
        /// </summary>
        public static int CompareSongsByScore(Song s1, Song s2)
        {
            return s1.score.CompareTo(s2.score);
        }
        /// <summary>
        /// Recomputes s.score from zero for placing s at overall position index right after
        /// lastSong, which is null at the start of a set. Penalties are subtracted for awkward
        /// openers and uncovered changeovers, and the CSV's positional bonuses are added. It may
        /// rewrite s.gtr, which the next song's scoring reads as lastSong.gtr, so songs must be
        /// scored in list order.
        /// </summary>
        private static void ScoreSongPair(Song lastSong, Song s, int index)
        {
            s.score = 0;
            // A guitar picked for an "Any" song by an earlier scoring holds only for that order.
            if (s.guitarSelected)
            {
                s.gtr = GuitarAssignment.GUITARASSIGNMENT_ANY;
                s.guitarSelected = false;
            }

            // Converts the overall index into a set number and a position within that set.
            // Example: with breaks at 12 and 24, index 14 gives set 1, position 2, and index 5
            // gives set 0, position 5.
            int positionInSet = -1;
            int setIndex = -1;
            if (SET_BREAK_INDEX_2 > 0 && index >= SET_BREAK_INDEX_2)
            {
                positionInSet = index - SET_BREAK_INDEX_2;
                setIndex = 2;
            }
            else if (SET_BREAK_INDEX_1 > 0 && index >= SET_BREAK_INDEX_1)
            {
                positionInSet = index - SET_BREAK_INDEX_1;
                setIndex = 1;
            }
            else
            {
                positionInSet = index;
                setIndex = 0;
            }

            // don't put these songs first
            if (lastSong == null)
            {
                if (s.keysCanWait) s.score -= PENALTY_KEYSCANWAIT_SETSTART;
            }
            if (lastSong == null)
            {
                if (s.guitarCanWait) s.score -= PENALTY_GUITARCANWAIT_SETSTART;
            }
            if (lastSong == null)
            {
                if (s.drumIntro) s.score -= PENALTY_DRUMINTRO_SETSTART;
            }

            // don't repeat a reptition in a row
            int lastIndex = SingerIndex(lastSong);
            int currIndex = SingerIndex(s);
            if (lastIndex == currIndex && currIndex != -1)
            {
                s.score -= PENALTY_SINGER_REPEAT;
            }
            bool guitarChangePenalty = false;
            bool bassRetunePenalty = false;
            bool keysPenalty = false;

            // check for keys to not wait for song change
            if (lastSong != null && !s.keysCanWait && !s.drumIntro && !lastSong.noKeysAtEnd)
            {
                keysPenalty = true;
                s.score -= PENALTY_KEYSCONFLICT;
            }

            // check for guitar change
            GuitarAssignment lastGA = lastSong == null ? GuitarAssignment.GUITARASSIGNMENT_ANY : lastSong.gtr;
            GuitarAssignment ga = s.gtr;
            if (!s.guitarCanWait && lastGA != ga && lastGA != GuitarAssignment.GUITARASSIGNMENT_ANY && ga != GuitarAssignment.GUITARASSIGNMENT_ANY && !lastSong.noGuitarAtEnd)
            {
                guitarChangePenalty = true;
                s.score -= PENALTY_GUITARCHANGE;
            }

            // check for bass retune
            BassTuning lastTuning = lastSong == null ? BassTuning.BASSTUNING_ANY : lastSong.bassTuning;
            BassTuning curTuning = s.bassTuning;
            if (!s.bassCanWait && lastTuning != curTuning && lastTuning != BassTuning.BASSTUNING_ANY && curTuning != BassTuning.BASSTUNING_ANY && !lastSong.noBassAtEnd)
            {
                bassRetunePenalty = true;
                s.score -= PENALTY_BASSRETUNE;
            }

            // if neither song cares about guitar, keep playing guitar for awhile
            if (s.gtr == GuitarAssignment.GUITARASSIGNMENT_ANY && lastSong != null && lastSong.gtr != GuitarAssignment.GUITARASSIGNMENT_ANY)
            {
                s.gtr = lastSong.gtr;
                s.guitarSelected = true;
            }

            // Any conflict among the first three songs of a set costs 20 more. Example: a bass
            // retune at position 1 costs 20 + 20 = 40.
            if (positionInSet < 3 && (guitarChangePenalty || bassRetunePenalty || keysPenalty))
            {
                s.score -= PENALTY_ANYCONFLICT_IN_FIRST_THREE_OF_A_SET;
            }

            // first song of set bonus
            if (positionInSet == 0)
            {
                s.score += s.setOpenerBonus;
            }

            // last song of set bonues
            if (index == SET_BREAK_INDEX_1-1 || index == SET_BREAK_INDEX_2-1 || index == N_SONGS-1)
            {
                s.score += s.setCloserBonus;
            }
            // True for the last three positions overall: with N_SONGS 20, that is indexes 17, 18
            // and 19.
            if (index > N_SONGS - 4)
            {
                s.score += s.lastThreeSongsBonus;
            }

            // Indexes 0 to 4, counted over the whole list and not per set.
            if (index <= 4)
            {
                s.score += s.firstFiveSongsBonus;
            }

            // Exactly one set bonus applies, and the third set takes the else branch.
            if (setIndex == 0) s.score += s.firstSetBonus;
            else if (setIndex == 1) s.score += s.secondSetBonus;
            else s.score += s.lastSetBonus;

            
        }
        /// <summary>
        /// Scores every candidate for position index after lastSong and returns one of the highest
        /// scorers, picked uniformly at random among ties. Scoring rewrites each candidate's score
        /// and possibly its gtr, and the sort reorders the caller's list in place. The list must
        /// not be empty, or topChoices has no element to pick.
        /// </summary>
        private static Song ChooseNextSong(List<Song> songs, Song lastSong, int index)
        {
            foreach (Song s in songs)
            {
                ScoreSongPair(lastSong, s, index);
            }

            // sort songs by score
            songs.Sort(CompareSongsByScore);

            // determine the max score, then pick randomly
            // in case of ties
            double maxScore = double.NegativeInfinity;
            foreach(Song s in songs)
            {
                if (s.score > maxScore) maxScore = s.score;
            }
            List<Song> topChoices = new List<Song>();
            foreach(Song s in songs)
            {
                if (s.score == maxScore) topChoices.Add(s);
            }
            Console.WriteLine("Max score is {0}, shared by {1} songs", maxScore, topChoices.Count);
            // Ties are broken at random, so two runs on the same input can give different orders.
            Random random = new Random();
            int choiceIndex = random.Next(0,topChoices.Count);
            Song ret = topChoices[choiceIndex];

            return ret;
        }
        /// <summary>
        /// Scores the list in order and returns the sum of the song scores. lastSong is reset to
        /// null at index 0 and at each set break, so openers are scored as such. Afterwards each
        /// song's score, gtr and guitarSelected reflect this order. Example: two songs scoring -10
        /// and 5 give -5.
        /// </summary>
        public static double EvaluateSongList(List<Song> songs)
        {
            Song lastSong = null;
            int index = 0;
            double score = 0;
            foreach (Song s in songs)
            {
                if ( (SET_BREAK_INDEX_1 > 0 && index == SET_BREAK_INDEX_1) ||
                     (SET_BREAK_INDEX_2 > 0 && index == SET_BREAK_INDEX_2) ||
                     index == 0)
                {
                    lastSong = null;
                }
                ScoreSongPair(lastSong, s, index);
                score += s.score;
                lastSong = s;
                index++;
            }
            return score;
        }
        // could have done this greedily, but instead I thought it'd be more fun
        // to explore simulated annealing.
        private static List<Song> ChooseOptimalSongs(List<Song> songs)
        {
            double betterThresholdStart = 0.95;
            double worseThresholdStart = 0;
            double betterThresholdEnd = 1;
            double worseThresholdEnd = 0;

            double endThresholdProgress = 0.90;
            double equalThreshold = 1.0;

            int iterations = TOTAL_ITERATIONS;
            Random random = new Random();
            int count = songs.Count;
            int percent = 0;

            int good = 0;
            int bad = 0;
            int equalCount = 0;

            double eval = 0;
            double coinToss = 0;
            for (int i = 0; i < iterations; i++)
            {
                // The report fires once per whole percent. At i == 0, newPercent equals the
                // starting 0, so the divisions by i below never run with i == 0.
                int newPercent = (int)Math.Floor(100 * ((double)i / iterations));
                if (newPercent != percent)
                {
                    Console.WriteLine("{0} percent done", 100 * (double)i / iterations);
                    Console.WriteLine("{0} good swaps ({1}), {2} bad swaps ({3}), {4} equal swaps", good, (double)good / i, bad, (double)bad / i, equalCount);
                    eval = EvaluateSongList(songs);
                    Console.WriteLine("Current score: {0}\n", eval);
                }
                percent = newPercent;

                int index1 = random.Next(0, count);
                int index2 = random.Next(0, count);
                if (index1 == index2) continue;

                // The list is scored both before and after the swap so the comparison sees the
                // real change; each call also overwrites every song's score.
                double prevEval = EvaluateSongList(songs);
                Song s = songs[index1];
                songs[index1] = songs[index2];
                songs[index2] = s; // swap
                double curEval = EvaluateSongList(songs);
                if (curEval == prevEval)
                {
                    coinToss = random.NextDouble();
                    // equalThreshold is 1.0 and NextDouble is below 1, so equal-score swaps are
                    // always kept.
                    if (coinToss < equalThreshold)
                    {
                        equalCount++;
                        continue;
                    }
                    else
                    {
                        s = songs[index1];
                        songs[index1] = songs[index2];
                        songs[index2] = s; // swap
                    }
                    continue;
                }

                bool curEvalIsBetter = curEval > prevEval;
                double betterThreshold = 1;
                double worseThreshold = 0;
                double progress = (double)i / iterations;
                // The acceptance chance for an improvement rises linearly from 0.95 toward 1. At
                // progress 0.5, for example, it is 0.975. Past 90% of the run it is exactly 1.
                if (progress > endThresholdProgress) betterThreshold = betterThresholdEnd;
                else betterThreshold = (progress * (betterThresholdEnd - betterThresholdStart)) + betterThresholdStart;
                // Start and end are both 0, so worseThreshold is always 0 and worsening swaps are
                // never accepted; "bad" therefore stays 0.
                if (progress > endThresholdProgress) worseThreshold = worseThresholdEnd;
                else worseThreshold = (progress * (worseThresholdEnd - worseThresholdStart)) + worseThresholdStart;
                coinToss = random.NextDouble();
                bool keepSwap = false;
                if (curEvalIsBetter)
                {
                    if (coinToss < betterThreshold)
                    {
                        good++;
                        keepSwap = true;
                    }
                }
                else
                {
                    if (coinToss < worseThreshold)
                    {
                        bad++;
                        keepSwap = true;
                    }
                }
                if (keepSwap) continue;

                // Undoes the rejected swap. The songs' score fields still hold values from the
                // swapped order until the next evaluation.
                s = songs[index1];
                songs[index1] = songs[index2];
                songs[index2] = s; // swap
            }

            return songs;
        }
        /// <summary>
        /// Builds the order one position at a time with ChooseNextSong, resetting lastSong at each
        /// set break. Every chosen song is removed from the input, so the caller's list ends empty
        /// while the returned list holds the same Song objects. A chosen song keeps any guitar that
        /// ScoreSongPair carried into it.
        /// </summary>
        public static List<Song> GreedySearch(List<Song> songs)
        {
            List<Song> ret = new List<Song>();
            Song lastSong = null;
            int index = 0;

            while (songs.Count > 0)
            {
                if (index != 0 && ((SET_BREAK_INDEX_1 > 0 && index == SET_BREAK_INDEX_1) || (SET_BREAK_INDEX_2 > 0 && index == SET_BREAK_INDEX_2)) )
                {
                    lastSong = null;
                    if(index != 0)
                        Console.WriteLine("Set break...");
                }
                Song s = ChooseNextSong(songs, lastSong, index);
                ret.Add(s);
                songs.Remove(s);
                lastSong = s;
                index++;
            }

            return ret;
        }
        /// <summary>
        /// Fills the list from the CSV and sets SET_BREAK_INDEX_1, SET_BREAK_INDEX_2 and N_SONGS as
        /// static state. Returns null when any exception is thrown, such as a missing file or a
        /// number that fails to parse, and on a song row with the wrong field count.
        /// </summary>
        private static List<Song> ReadSongData()
        {
            List<Song> ret = new List<Song>();
            try
            {
                // The copy overwrites any earlier TMP_CSV_FILE.
                System.IO.File.Copy(INPUT_FILE, TMP_CSV_FILE, true);
                
                // open file parser
                using (StreamReader reader = new StreamReader(TMP_CSV_FILE))
                {
                    int lineIndex = -1;
                    string line = null; 
                    while (true)
                    {
                        line = reader.ReadLine();
                        if (line == null) break;

                        lineIndex++;
                        // The first line is a header and is skipped; lineIndex counts every line
                        // read, blank ones included.
                        if (lineIndex == 0) continue;
                        line = line.Trim();
                        if (line.Length == 0) continue;
                        // A line starting with END stops parsing, and any later lines are ignored.
                        if (line.StartsWith("END")) break;

                        char[] delims = { ',' };
                        // A plain split on commas, so titles must not contain commas, or the row
                        // gains a field and fails the count check.
                        string[] columns = line.Split(delims);

                        // Empty cells are dropped from a SET_BREAK row. The second field then
                        // picks the break (0 for the first, 1 for the second, other values
                        // ignored) and the third gives its start index. Example: SET_BREAK,,0,12
                        // sets SET_BREAK_INDEX_1 to 12. The index refers to the final order, not
                        // to the row's place in the file.
                        if (line.StartsWith("SET_BREAK"))
                        {
                            List<string> newColumns = new List<string>();
                            for (int i = 0; i < columns.Length; i++)
                            {
                                if (columns[i].Length == 0) continue;
                                newColumns.Add(columns[i]);
                            }
                            int set = int.Parse(newColumns[1]);
                            int index = int.Parse(newColumns[2]);
                            Console.WriteLine("Breaking set {0} at index {1}", set, index);
                            if (set == 0)
                            {
                                SET_BREAK_INDEX_1 = index;
                            }
                            else if (set == 1)
                            {
                                SET_BREAK_INDEX_2 = index;
                            }
                            continue;
                        }

                        // A row that is not a SET_BREAK row must have exactly 20 fields; otherwise
                        // the whole read returns null.
                        if (columns.Length != (int)SongDetailsColumns.COLUMN_NUMCOLUMNS)
                        {
                            Console.WriteLine("Illegal line: {0}", line);
                            return null;
                        }

                        Song s = new Song();
                        s.title = columns[(int)SongDetailsColumns.COLUMN_TITLE].Trim();
                        // Rows with an empty title are skipped without a message.
                        if (s.title.Length == 0) continue;
                        s.paulVox = str2va(columns[(int)SongDetailsColumns.COLUMN_PAULVOX].Trim());
                        s.emVox = str2va(columns[(int)SongDetailsColumns.COLUMN_EMVOX].Trim());
                        s.connorVox = str2va(columns[(int)SongDetailsColumns.COLUMN_CONNORVOX].Trim());
                        // A flag column is true for any non-empty cell, whatever it contains.
                        s.drumIntro = columns[(int)SongDetailsColumns.COLUMN_DRUMINTRO].Trim().Length > 0;
                        s.keysCanWait = columns[(int)SongDetailsColumns.COLUMN_KEYSCANWAIT].Trim().Length > 0;
                        s.noKeysAtEnd = columns[(int)SongDetailsColumns.COLUMN_NOKEYSATEND].Trim().Length > 0;
                        s.guitarCanWait = columns[(int)SongDetailsColumns.COLUMN_GUITARCANWAIT].Trim().Length > 0;
                        s.noGuitarAtEnd = columns[(int)SongDetailsColumns.COLUMN_NOGUITARATEND].Trim().Length > 0;
                        s.gtr = str2ga(columns[(int)SongDetailsColumns.COLUMN_GUITAR].Trim());
                        s.bassTuning = str2bt(columns[(int)SongDetailsColumns.COLUMN_BASSTUNING].Trim());
                        s.noBassAtEnd = columns[(int)SongDetailsColumns.COLUMN_NOBASSATEND].Trim().Length > 0;
                        s.bassCanWait = columns[(int)SongDetailsColumns.COLUMN_BASSCANWAIT].Trim().Length > 0;
                        // An empty bonus cell means 0; any other value is parsed as a double in
                        // the current culture, and a bad number throws into the catch below.
                        s.setOpenerBonus = columns[(int)SongDetailsColumns.COLUMN_SETOPENERBONUS].Trim().Length == 0 ? 0 : double.Parse(columns[(int)SongDetailsColumns.COLUMN_SETOPENERBONUS]);
                        s.setCloserBonus = columns[(int)SongDetailsColumns.COLUMN_SETCLOSERBONUS].Trim().Length == 0 ? 0 : double.Parse(columns[(int)SongDetailsColumns.COLUMN_SETCLOSERBONUS]);
                        s.firstFiveSongsBonus = columns[(int)SongDetailsColumns.COLUMN_FIRSTFIVESONGSBONUS].Trim().Length == 0 ? 0 : double.Parse(columns[(int)SongDetailsColumns.COLUMN_FIRSTFIVESONGSBONUS]);
                        s.lastThreeSongsBonus = columns[(int)SongDetailsColumns.COLUMN_LASTTHREESONGSBONUS].Trim().Length == 0 ? 0 : double.Parse(columns[(int)SongDetailsColumns.COLUMN_LASTTHREESONGSBONUS]);
                        s.firstSetBonus = columns[(int)SongDetailsColumns.COLUMN_FIRSTSETBONUS].Trim().Length == 0 ? 0 : double.Parse(columns[(int)SongDetailsColumns.COLUMN_FIRSTSETBONUS]);
                        s.secondSetBonus = columns[(int)SongDetailsColumns.COLUMN_SECONDSETBONUS].Trim().Length == 0 ? 0 : double.Parse(columns[(int)SongDetailsColumns.COLUMN_SECONDSETBONUS]);
                        s.lastSetBonus = columns[(int)SongDetailsColumns.COLUMN_LASTSETBONUS].Trim().Length == 0 ? 0 : double.Parse(columns[(int)SongDetailsColumns.COLUMN_LASTSETBONUS]);
                        ret.Add(s);
                    }
                    // Counts only the song rows kept, which is the length of the list that gets
                    // ordered.
                    N_SONGS = ret.Count;
                } // auto close reader
                Console.WriteLine("Parsed {0} songs, breaking at {1} and {2}", N_SONGS, SET_BREAK_INDEX_1, SET_BREAK_INDEX_2);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error processing file: {0}", e.ToString());
                return null;
            }
            Console.WriteLine("Parsed {0} songs", ret.Count);
            return ret;
        }
        /// <summary>
        /// The greedy order comes first and the swap search then refines it; GreedySearch empties
        /// the list passed in.
        /// </summary>
        private static List<Song> SortSongs(List<Song> songs)
        {
            List<Song> ret = GreedySearch(songs);
            ret = ChooseOptimalSongs(ret);

            return ret;
        }
        /// <summary>
        /// Writes a padded text listing and fills the HTML template, where each set's songs replace
        /// SETCONTENT1, SETCONTENT2 or SETCONTENT3. Any exception is reported with the title of the
        /// song being written, and the method then returns.
        /// </summary>
        private static void WriteSetList(List<Song> songs)
        {
            Song curSong = null;

            try
            {
                using (StreamWriter writer = new StreamWriter(OUTPUT_TEXT_FILE))
                {
                    string contents = File.ReadAllText(INPUT_HTML_TEMPLATE);
                    string songlist = "";
                    string currentTag = "";

                    int index = 0;
                    Song lastSong = null;

                    // Rescoring here makes each song's score and guitar match the final order
                    // before they are printed, because the search may have left values from a
                    // rejected swap.
                    double fullScore = EvaluateSongList(songs);
                    writer.WriteLine("Total score: {0}\n", fullScore);

                    foreach (Song s in songs)
                    {
                        curSong = s;

                        if (index == 0 || (SET_BREAK_INDEX_1 > 0 && index == SET_BREAK_INDEX_1) || (SET_BREAK_INDEX_2 > 0 && index == SET_BREAK_INDEX_2))
                        {
                            Console.WriteLine("");
                            writer.WriteLine("");
                            lastSong = null;
                        }
                        // At a break, the songs collected so far belong to the previous set.
                        // Example: breaks at 12 and 24 put indexes 0 to 11 in SETCONTENT1, 12 to
                        // 23 in SETCONTENT2 and the rest in SETCONTENT3 after the loop. With only
                        // the first break set, the remaining songs go to SETCONTENT3 and the
                        // second tag is left as is.
                        if ((SET_BREAK_INDEX_1 > 0 && index == SET_BREAK_INDEX_1) || (SET_BREAK_INDEX_2 > 0 && index == SET_BREAK_INDEX_2))
                        {
                            currentTag = SETMARKER + (index == SET_BREAK_INDEX_1 ? "1" : "2");
                            contents = contents.Replace(currentTag, songlist);
                            songlist = "";
                        }

                        string songHTML = "<p class=\"song\">";

                        string singer = SingerName(s);
                        string guitar = GuitarName(s);

                        songHTML += s.title;
                        // The HTML names the singer for every song except singer index 1 and songs
                        // with no singer.
                        if (SingerIndex(s) != SINGERINDEX_EMILY && SingerIndex(s) != -1) songHTML += " (" + singer + ")";

                        Console.WriteLine("Writing song {0}", s.title);
                        writer.Write("{0,-30}", s.title);
                        writer.Write("{0,-10}", singer);
                        writer.Write("{0,-10}", guitar);
                        writer.Write("{0,-5}", s.score);
                        if (s.guitarSelected) writer.Write(" (guitar selected)");
                        // The short HTML tags kc, gc and bc match the text labels for keys, guitar
                        // and bass.
                        if (lastSong != null && !s.keysCanWait && !s.drumIntro && !lastSong.noKeysAtEnd) {
                            writer.Write(" (keys conflict)");
                            songHTML += " (kc)";
                        }
                        // These conflict labels repeat the scoring conditions.
                        if ( lastSong != null && !s.guitarCanWait && s.gtr != lastSong.gtr && s.gtr != GuitarAssignment.GUITARASSIGNMENT_ANY && lastSong.gtr != GuitarAssignment.GUITARASSIGNMENT_ANY && !lastSong.noGuitarAtEnd)
                        {
                            writer.Write(" (guitar conflict)");
                            songHTML += " (gc)";
                        }
                        if (lastSong != null && !s.bassCanWait && s.bassTuning != lastSong.bassTuning && s.bassTuning != BassTuning.BASSTUNING_ANY && lastSong.bassTuning != BassTuning.BASSTUNING_ANY && !lastSong.noBassAtEnd)
                        {
                            writer.Write(" (bass retune)");
                            songHTML += " (bc)";
                        }
                        lastSong = s;
                        writer.WriteLine("");

                        songHTML += "</p>";
                        songHTML += "\n";

                        songlist += songHTML;

                        index++;
                    }
                    
                    // Songs after the last break fill the third placeholder.
                    currentTag = SETMARKER + "3";
                    contents = contents.Replace(currentTag, songlist);
                    songlist = "";

                    writer.Close();

                    File.WriteAllText(OUTPUT_HTML_FILE, contents);
                }// auto close writer
            }
            catch (Exception e)
            {
                Console.WriteLine("Error at song {0} writing file: {1}", curSong == null ? "null" : curSong.title, e.ToString());
                return;
            }
            Console.WriteLine("Done writing set list...");
        }
        /// <summary>
        /// Stops if reading fails; otherwise orders the songs and writes the outputs.
        /// </summary>
        static void Main(string[] args)
        {
            List<Song> songs = ReadSongData();
            if (songs == null) return;
            songs = SortSongs(songs);
            WriteSetList(songs);
        }
    }
}
