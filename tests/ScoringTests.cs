/*
 * Unit-tests the song-list scoring by setting the static break and count fields, scoring a
 * hand-built list in place and checking the score each song receives.
 */
using System.Collections.Generic;
using Xunit;

namespace SetListGenerator.Tests
{
    // The break indexes and N_SONGS are static, so these cases share one class and run one at a time.
    public class ScoringTests
    {
        /// <summary>
        /// Every call resets both break indexes and N_SONGS, since the previous case leaves its
        /// values behind; callers pass -1 when they want no break.
        /// </summary>
        static List<Song> Evaluate(int setBreak, params Song[] songs)
        {
            Program.SET_BREAK_INDEX_1 = setBreak;
            Program.SET_BREAK_INDEX_2 = -1;
            Program.N_SONGS = songs.Length;
            var list = new List<Song>(songs);
            Program.EvaluateSongList(list);
            return list;
        }

        [Fact]
        public void RepeatedLeadSingerIsPenalised()
        {
            var songs = Evaluate(-1,
                new Song { paulVox = VocalAssignment.VOCALASSIGNMENT_PRIMARY },
                new Song { paulVox = VocalAssignment.VOCALASSIGNMENT_PRIMARY, keysCanWait = true });

            Assert.Equal(-10, songs[1].score);
        }

        [Fact]
        public void BassRetuneCostsMoreInTheFirstThreeSongsOfASet()
        {
            var songs = Evaluate(-1,
                new Song { noKeysAtEnd = true, bassTuning = BassTuning.BASSTUNING_D },
                new Song { noKeysAtEnd = true, bassTuning = BassTuning.BASSTUNING_E },
                new Song { noKeysAtEnd = true, bassTuning = BassTuning.BASSTUNING_E },
                new Song { noKeysAtEnd = true, bassTuning = BassTuning.BASSTUNING_D });

            // Both assertions price a bass tuning change: D to E at index 1 costs -40, E to D at
            // index 3 costs -20; the unchanged E at index 2 is not checked.
            Assert.Equal(-40, songs[1].score);
            Assert.Equal(-20, songs[3].score);
        }

        [Fact]
        public void SetOpenerPenaltiesApplyOnlyToTheFirstSong()
        {
            var songs = Evaluate(-1,
                new Song { keysCanWait = true, guitarCanWait = true, drumIntro = true, setOpenerBonus = 5 },
                new Song { keysCanWait = true, guitarCanWait = true, drumIntro = true, setOpenerBonus = 5 });

            // Identical songs score -25 and 0, so the wait and drum-intro flags only cost points
            // when the song opens the set.
            Assert.Equal(-25, songs[0].score);
            Assert.Equal(0, songs[1].score);
        }

        [Fact]
        public void SetBreakClearsThePreviousSong()
        {
            var songs = Evaluate(1,
                new Song { paulVox = VocalAssignment.VOCALASSIGNMENT_PRIMARY, bassTuning = BassTuning.BASSTUNING_D },
                new Song { paulVox = VocalAssignment.VOCALASSIGNMENT_PRIMARY, bassTuning = BassTuning.BASSTUNING_E, setOpenerBonus = 5 });

            // With SET_BREAK_INDEX_1 at 1, the second song keeps only its opener bonus of 5,
            // despite sharing the lead singer and changing bass tuning.
            Assert.Equal(5, songs[1].score);
        }

        [Fact]
        public void AnyGuitarSongIsAnyAgainInANewOrder()
        {
            // The same instance is scored in both orders, so evaluation has to rewrite its fields
            // each time rather than keep the first result.
            var any = new Song { gtr = GuitarAssignment.GUITARASSIGNMENT_ANY };
            Evaluate(-1, new Song { noKeysAtEnd = true, gtr = GuitarAssignment.GUITARASSIGNMENT_STRAT }, any);
            Evaluate(-1, new Song { noKeysAtEnd = true, gtr = GuitarAssignment.GUITARASSIGNMENT_HEAVY }, any);
            Assert.Equal(0, any.score);
            // After following a heavy-guitar song it holds HEAVY, not the STRAT from the first
            // order, and still scores 0.
            Assert.Equal(GuitarAssignment.GUITARASSIGNMENT_HEAVY, any.gtr);

            // The generator's other version scores the same way.
            var other = new SetListGenerator.Song { gtr = GuitarAssignment.GUITARASSIGNMENT_ANY };
            SetListGenerator.EvaluateSongList(new List<SetListGenerator.Song> { new SetListGenerator.Song { noKeysAtEnd = true, gtr = GuitarAssignment.GUITARASSIGNMENT_STRAT }, other });
            SetListGenerator.EvaluateSongList(new List<SetListGenerator.Song> { new SetListGenerator.Song { noKeysAtEnd = true, gtr = GuitarAssignment.GUITARASSIGNMENT_HEAVY }, other });
            Assert.Equal(0, other.score);
        }
    }
}
