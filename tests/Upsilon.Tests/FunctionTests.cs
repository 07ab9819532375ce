/*
 * xUnit tests of Upsilon functions and coroutines, driven through Executor. They cover calls from
 * script and from the host, overload choice, anonymous functions and the errors that wrong calls
 * raise. The Run helper steps a coroutine with MoveNext and collects each Current value, so
 * coroutine tests compare the whole yield sequence at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Upsilon;
using Upsilon.Exceptions;
using Xunit;

namespace UpsilonTests
{
    public class FunctionTests
    {
        [Fact]
        public void FunctionIsCalledFromScriptAndHost()
        {
            const string input = "function add(a, b) return a + b end\nlocal r = add(1, 2)";
            // The host passes the ints 1 and 2 and gets back the long 3; the next line reads the
            // same sum from the script's local r.
            Assert.Equal(3L, Executor.EvaluateFunction<long>(input, "add", new object[] {1, 2}));
            Assert.Equal(3L, Executor.ParseInputAndEvaluate(input).GetVariable<long>("r"));
        }

        [Fact]
        public void TypedParametersBindTheBodyAtOnce()
        {
            const string input = "function add(number a, number b) return a + b end";
            Assert.Equal(5L, Executor.EvaluateFunction<long>(input, "add", new object[] {2, 3}));
            // With number parameters, passing the string 'x' is rejected when the script is
            // parsed, as a ParseException, not while it runs.
            var exception = Assert.Throws<ParseException>(() =>
                Executor.EvaluateScript("function add(number a, number b) return a + b end\nadd('x', 1)"));
            Assert.Contains("No valid function with name 'add'", exception.ErrorMessage);
        }

        [Fact]
        public void OverloadsAreChosenByParameterCount()
        {
            const string input = @"
function f(a) return a end
function f(a, b) return a + b end
return f(1) + f(2, 3) + f(10)";
            // One-argument f returns its argument and two-argument f the sum, so 1 + 5 + 10 = 16.
            Assert.Equal(16L, Executor.EvaluateScript<long>(input));
            const string typed = @"
function g(number a, b) return a * b end
function g(string a, b) return a end
return g('x', 1)";
            // Both g take two parameters, so the first one's type decides; 'x' is a string, and
            // that overload returns 'x'.
            Assert.Equal("x", Executor.EvaluateScript<string>(typed));
        }

        [Fact]
        public void AnonymousFunctionInALocalIsCalled()
        {
            Assert.Equal(12L, Executor.EvaluateScript<long>("local mul = function(a, b) return a * b end\nreturn mul(3, 4)"));
        }

        [Fact]
        public void WrongHostCallGivesItsError()
        {
            const string input = "function add(a, b) return a + b end";
            // An unknown name throws ArgumentException from the host call, while a known name
            // given one argument instead of two throws EvaluationException.
            Assert.Throws<ArgumentException>(() => Executor.EvaluateFunction<long>(input, "missing"));
            var exception = Assert.Throws<EvaluationException>(() =>
                Executor.EvaluateFunction<long>(input, "add", new object[] {1}));
            Assert.Contains("No function found with name 'add'", exception.ErrorMessage);
        }

        private static List<object> Run(string input, string function)
        {
            var list = new List<object>();
            var coroutine = Executor.EvaluateFunctionCoroutine(input, function);
            while (coroutine.MoveNext())
                list.Add(coroutine.Current);
            return list;
        }

        [Fact]
        public void CoroutineYieldsEachValue()
        {
            Assert.Equal(new object[] {1L, 2L, 3L}, Run("coroutine gen() yield 1 yield 2 yield 3 end", "gen"));
        }

        [Fact]
        public void YieldOfAnotherCoroutinePassesOnItsValues()
        {
            const string input = "coroutine inner() yield 1 yield 2 end\ncoroutine outer() yield inner() yield 3 end";
            // The two values of inner come through one by one, ahead of the 3 from outer.
            Assert.Equal(new object[] {1L, 2L, 3L}, Run(input, "outer"));
        }

        [Fact]
        public void YieldInsideBranchesAndLoopsHandsOutItsValue()
        {
            const string input = @"
coroutine gen()
    if true then yield 1 else yield 0 end
    if false then yield 0 else yield 2 end
    local i = 3
    while i < 5 do
        yield i
        i = i + 1
    end
    for j = 5, 6 do yield j end
    for k, v in pairs({7}) do yield v end
    for k in pairs({a = 8}) do yield k end
end";
            // The false branches never yield 0. The while loop gives 3 and 4 and the numeric for
            // gives 5 and 6, its end included. The pairs over {7} gives the value 7, and the
            // one-variable pairs over {a = 8} gives the key "a".
            Assert.Equal(new object[] {1L, 2L, 3L, 4L, 5L, 6L, 7L, "a"}, Run(input, "gen"));
        }

        [Fact]
        public void YieldOutsideACoroutineIsARuntimeError()
        {
            // A plain function that yields fails only when run, as a ScriptRuntimeException,
            // unlike the parse-time error for typed arguments.
            var exception = Assert.Throws<ScriptRuntimeException>(() =>
                Executor.EvaluateScript("function f() yield 1 end\nf()"));
            Assert.Contains("not executed as a coroutine", exception.ErrorMessage);
        }

        [Fact]
        public void PlainFunctionIsNotRunAsACoroutine()
        {
            var exception = Assert.Throws<EvaluationException>(() => Run("function f() return 1 end", "f"));
            Assert.Contains("is not a coroutine", exception.ErrorMessage);
        }
    }
}
