/*
 * Checks the built-in script functions: print, assert and error, the conversions, the string and
 * list libraries, pairs and ipairs, and require with its module cache. It ends with
 * Executor.ContinueWith, where a new script runs against an earlier one's variables. The module
 * tests write .yup files into fresh temporary folders and point a ScriptLoader's ModulesPath at
 * them through ScriptOptions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Upsilon;
using Upsilon.Exceptions;
using Xunit;

namespace UpsilonTests
{
    public class StandardLibraryTests
    {
        [Fact]
        public void PrintGoesToPrintResult()
        {
            var printed = new List<string>();
            // PrintResult receives each printed value as text, so the number 2 arrives as "2".
            Executor.EvaluateScript("print('hi')\nprint(1 + 1)", new ScriptOptions {PrintResult = printed.Add});
            Assert.Equal(new[] {"hi", "2"}, printed);
        }

        [Fact]
        public void AssertAndErrorThrowWithTheirMessages()
        {
            // xUnit's Assert.Throws matches the exact type, so these calls must raise plain
            // Exception. Its message is the script's own text, or 'assertion failed!' when none is
            // given.
            Assert.Equal("assertion failed!", Assert.Throws<Exception>(() => Executor.EvaluateScript("assert(false)")).Message);
            Assert.Equal("msg", Assert.Throws<Exception>(() => Executor.EvaluateScript("assert(false, 'msg')")).Message);
            Assert.Equal("boom", Assert.Throws<Exception>(() => Executor.EvaluateScript("error('boom')")).Message);
            Executor.EvaluateScript("assert(true)");
        }

        [Fact]
        public void ConversionFunctionsGiveTheirValues()
        {
            Assert.Equal("12", Executor.EvaluateScript<string>("return tostring(12)"));
            // Adding 0 shows that the converted value works as a number; '12' becomes 12.
            Assert.Equal(12L, Executor.EvaluateScript<long>("return tonumber('12') + 0"));
            Assert.Equal(1.5, Executor.EvaluateScript<double>("return tonumber('1.5')"));
            var culture = CultureInfo.CurrentCulture;
            // Under a culture that writes decimals with a comma, '1.5' must still parse to 1.5, so
            // tonumber does not follow the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(1.5, Executor.EvaluateScript<double>("return tonumber('1.5')"));
            }
            finally
            {
                // The culture is restored in finally, so a failed assert does not leave later code
                // on this thread under the changed culture.
                CultureInfo.CurrentCulture = culture;
            }
            // type reports the type name with a capital letter, 'String'.
            Assert.Equal("String", Executor.EvaluateScript<string>("return type('a')"));
            // cast gives the converted value the number type, so the binder accepts x + 2, which
            // gives 3.
            Assert.Equal(3L, Executor.EvaluateScript<long>("local x = cast(tonumber('1'), 'number') return x + 2"));
        }

        [Fact]
        public void StringLibraryFunctionsWork()
        {
            Assert.Equal(3L, Executor.EvaluateScript<long>("return string.len('abc')"));
            // Index 2 picks 'b' (98); with no index, the first character 'a' (97) is read.
            Assert.Equal(98L, Executor.EvaluateScript<long>("return string.byte('abc', 2)"));
            Assert.Equal(97L, Executor.EvaluateScript<long>("return string.byte('abc')"));
            Assert.Equal("ab", Executor.EvaluateScript<string>("return string.lower('AB')"));
            Assert.Equal("AB", Executor.EvaluateScript<string>("return string.upper('ab')"));
            Assert.Equal("cba", Executor.EvaluateScript<string>("return string.reverse('abc')"));
            // The expected values fit a zero-based start and an exclusive end. From 1 to 3 of
            // 'hello' gives 'el', from 2 gives 'llo', and -2 counts back from the end to give
            // 'lo'.
            Assert.Equal("el", Executor.EvaluateScript<string>("return string.sub('hello', 1, 3)"));
            Assert.Equal("llo", Executor.EvaluateScript<string>("return string.sub('hello', 2)"));
            Assert.Equal("lo", Executor.EvaluateScript<string>("return string.sub('hello', -2)"));
        }

        [Fact]
        public void ListLibraryFindsAndRemovesValues()
        {
            Assert.True(Executor.EvaluateScript<bool>("return list.contains({1, 2, 3}, 2)"));
            Assert.False(Executor.EvaluateScript<bool>("return list.contains({1, 2, 3}, 4)"));
            // Removing from a three-entry table leaves a length of 2.
            Assert.Equal(2L, Executor.EvaluateScript<long>("local t = {1, 2, 3} list.remove(t, 2) return #t"));
            var hostList = new List<long> {1, 2, 3};
            // The host List<long> is passed in as l, and the script's remove works on that same
            // list, so the host sees {1, 3} afterwards.
            var script = Executor.ParseInput("function f(l) list.remove(l, 2) return list.contains(l, 3) end");
            // Evaluate runs the top level first, so f exists before EvaluateFunction calls it.
            script.Evaluate();
            Assert.True(script.EvaluateFunction<bool>("f", new object[] {hostList}));
            Assert.Equal(new List<long> {1, 3}, hostList);
        }

        [Fact]
        public void PairsAndIpairsWalkATable()
        {
            // Setting t[2] to nil drops that entry. pairs then sums 1 + 3 = 4, ipairs sums 4 + 5 =
            // 9, and the result is 4 * 100 + 9 = 409.
            const string input = @"
local t = {1, 2, 3}
t[2] = nil
local sum = 0
for k, v in pairs(t) do sum = sum + v end
local count = 0
for k, v in ipairs({4, 5}) do count = count + v end
return sum * 100 + count";
            Assert.Equal(409L, Executor.EvaluateScript<long>(input));
        }

        [Fact]
        public void RequireRunsAModuleOnce()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            // The module sets a global and returns a table, and the caller reads both: s is 5 + 10
            // = 15 and m.value is 2.
            File.WriteAllText(Path.Combine(folder, "m.yup"), "shared = 5\nreturn {value = 2}");
            var options = new ScriptOptions {ScriptLoader = new ScriptLoader {ModulesPath = folder}};
            const string input = "local m = require('m')\nlocal s = shared + 10\nreturn m.value";
            var script = Executor.ParseInputAndEvaluate(input, options);
            Assert.Equal(2L, script.Evaluate<long>());
            Assert.Equal(15L, script.GetVariable<long>("s"));

            // The file now holds other values, but the same options still give 2, because the
            // module handler on these options keeps the first result. Only after ClearCachedModule
            // does require read the file again and return 1.
            File.WriteAllText(Path.Combine(folder, "m.yup"), "shared = 1\nreturn {value = 1}");
            Assert.Equal(2L, Executor.EvaluateScript<long>(input, options));
            options.ModuleHandler.ClearCachedModule("m");
            Assert.Equal(1L, Executor.EvaluateScript<long>(input, options));
        }

        [Fact]
        public void RequiredModuleReturnsAreCheckedApartFromTheScripts()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            // The module returns a table while the script returns a number, and each return is
            // checked on its own. The module's function and global are visible to the caller, so
            // square(5) + pi is 25 + 3 = 28.
            File.WriteAllText(Path.Combine(folder, "geometry.yup"), "function square(number n) return n * n end\npi = 3\nreturn {name = 'geo'}");
            var printed = new List<string>();
            var options = new ScriptOptions {ScriptLoader = new ScriptLoader {ModulesPath = folder}, PrintResult = printed.Add};
            Assert.Equal(28L, Executor.EvaluateScript<long>("local geo = require('geometry') print(geo.name) return square(5) + pi", options));
            Assert.Equal(new[] {"geo"}, printed);
        }

        [Fact]
        public void MissingModuleIsABindErrorNamingTheFolder()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var options = new ScriptOptions {ScriptLoader = new ScriptLoader {ModulesPath = folder}};
            // A missing module fails at binding, and the message gives the folder as a full path.
            var exception = Assert.Throws<ParseException>(() => Executor.ParseInputAndEvaluate("require('none')", options));
            Assert.Equal($"Can't find module 'none' in folder '{Path.GetFullPath(folder)}'", exception.ErrorMessage);
        }

        [Fact]
        public void ContinueWithSeesTheFirstRunsVariables()
        {
            // b is local to the first script, yet the continuation can still see it, so c = 1 + 2
            // = 3.
            var first = Executor.ParseInputAndEvaluate("a = 1\nlocal b = 2");
            var second = Executor.ContinueWith(first, "c = a + b");
            second.Evaluate();
            Assert.Equal(3L, second.GetVariable<long>("c"));
            Assert.True(second.HasVariable("a"));
            Assert.False(second.HasVariable("d"));
            Assert.Contains("c", second.GetVariables().Keys);
            // A file name passed to ContinueWith is carried into the runtime error raised during
            // evaluation.
            var third = Executor.ContinueWith(second, "local t = nil\nlocal x = t[1]", "third.yup");
            Assert.Equal("third.yup", Assert.Throws<EvaluationException>(() => third.Evaluate()).FileName);
            // The parameter of a called function does not stay in scope, so a continuation that
            // reads p fails with a ParseException.
            var called = Executor.ContinueWith(Executor.ParseInputAndEvaluate("function f(p) return p end"), "local r = f(1)");
            called.Evaluate();
            Assert.Throws<ParseException>(() => Executor.ContinueWith(called, "return p").Evaluate());
        }

        [Fact]
        public void ContinuedScriptReturnsAnotherTypeThanTheFirst()
        {
            // The first script returns a number; the continuation can return a string built from
            // the same x, here 'a1'.
            var first = Executor.ParseInputAndEvaluate("x = 1 return x");
            Assert.Equal("a1", Executor.ContinueWith(first, "return 'a' + x").Evaluate<string>());
        }
    }
}
