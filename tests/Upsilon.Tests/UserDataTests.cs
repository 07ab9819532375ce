/*
 * Checks how host .NET objects behave in scripts: member reads and writes, overloads and optional
 * parameters, operators, and conversion of script tables to host parameter types. It also covers
 * delegates, enumerators run as coroutines, binder errors on members, in-place edits of host
 * collections, and conversion of results back to host types. The static constructor registers the
 * types and a shared TestClass, under the global name testObject, once before the tests use them.
 * Scripts reach host members through lower-case names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Upsilon;
using Upsilon.BaseTypes.UserData;
using Upsilon.BoundTypes;
using Upsilon.Exceptions;
using Upsilon.StandardLibraries;
using Xunit;

namespace UpsilonTests
{
    /// <summary>
    /// Host type exposed to scripts as testClass. Its overloads differ by argument type and count,
    /// and its members give each test something to call.
    /// </summary>
    [UpsilonUserData("testClass")]
    public class TestClass
    {
        public long Field = 1;
        public string Name { get; set; } = "a";
        public long ReadOnly { get; } = 3;

        /// <summary>
        /// The overload is chosen by the arguments: one number picks this one, one string picks the
        /// next, and a string then a number picks the third.
        /// </summary>
        public long Add(long a) => Field + a;
        public string Add(string s) => Name + s;
        public long Add(string s, long n) => n;
        /// <summary>
        /// When called with one argument, b takes its default of 10.
        /// </summary>
        public long Optional(long a, long b = 10) => a + b;
        public ArrayList Items = new ArrayList {5L};
        public Hashtable Named = new Hashtable();
        /// <summary>
        /// This parameter and the next two take script values converted to a long array, an int
        /// sequence and a long-keyed dictionary.
        /// </summary>
        public long Sum(long[] values) => values.Sum();
        public long Total(IEnumerable<int> values) => values.Sum();
        /// <summary>
        /// Reads the value under key 2; a table of positional entries supplies keys 1 and 2.
        /// </summary>
        public long Second(Dictionary<long, long> values) => values[2];
        public string Repeat(char c, long n) => new string(c, (int) n);

        /// <summary>
        /// Yields boxed ints, not longs; the coroutine test expects them in that form.
        /// </summary>
        public IEnumerator Count()
        {
            yield return 1;
            yield return 2;
        }

        /// <summary>
        /// Each operator returns a new instance and leaves the operand unchanged.
        /// </summary>
        public static TestClass operator +(TestClass a, long b) => new TestClass {Field = a.Field + b};
        public static TestClass operator -(TestClass a, long b) => new TestClass {Field = a.Field - b};
        public static TestClass operator *(TestClass a, long b) => new TestClass {Field = a.Field * b};
        public static TestClass operator /(TestClass a, long b) => new TestClass {Field = a.Field / b};
        public static TestClass operator %(TestClass a, long b) => new TestClass {Field = a.Field % b};
        public static TestClass operator -(TestClass a) => new TestClass {Field = -a.Field};
    }

    /// <summary>
    /// Generic type with only a unary minus; it is registered as an open generic, so a closed
    /// Box&lt;long&gt; can be negated in a script.
    /// </summary>
    public class Box<T>
    {
        public bool Negated;
        public static Box<T> operator -(Box<T> a) => new Box<T> {Negated = !a.Negated};
    }

    [UpsilonUserData("testEnum")]
    public enum TestEnum
    {
        First,
        Second
    }

    [UpsilonCreateStatic("TestStatic")]
    public class TestStatic
    {
        public long Value => 42;
    }

    public class UserDataTests
    {
        /// <summary>
        /// One instance the tests share through the global testObject; they read it without
        /// changing it, so Field stays 1 and Name stays 'a'.
        /// </summary>
        private static readonly TestClass Global = new TestClass();

        /// <summary>
        /// Runs once, before the class is first used, so the registrations are in place for the
        /// tests below.
        /// </summary>
        static UserDataTests()
        {
            UserDataTypeHandler.LoadType<TestClass>();
            UserDataTypeHandler.LoadType(typeof(Box<>), "box");
            UserDataTypeHandler.LoadAssembly(typeof(TestClass).Assembly);
            StaticScope.RegisterStaticVariable("testObject", Global);
        }

        [Fact]
        public void ScriptUsesAHostObject()
        {
            // With Field set to 5: add(1) is 6, optional(1) is 1 + 10 = 11, optional(1, 2) is 3
            // and readonly is 3, for 23 in all. Name is written on the host object itself.
            const string input = @"
function f(testClass o)
    o.field = 5
    o.name = 'n'
    return o.add(1) + o.optional(1) + o.optional(1, 2) + o.readonly
end";
            var host = new TestClass();
            Assert.Equal(6L + 11L + 3L + 3L, Executor.EvaluateFunction<long>(input, "f", new object[] {host}));
            Assert.Equal("n", host.Name);
            // The string argument selects the string overload, which joins Name 'a' with 'x'.
            Assert.Equal("ax", Executor.EvaluateScript<string>("return testObject.add('x')"));
            // UpsilonCreateStatic makes the class a global; its Value is read as value.
            Assert.Equal(42L, Executor.EvaluateScript<long>("return TestStatic.value"));
        }

        [Fact]
        public void PropertyWithoutPublicSetterIsAnError()
        {
            // ReadOnly has only a getter, so the assignment fails at binding.
            var exception = Assert.Throws<ParseException>(() => Executor.EvaluateScript("testObject.readonly = 1"));
            Assert.Contains("does not have a publicly available setter", exception.ErrorMessage);
        }

        [Fact]
        public void HostOperatorsApply()
        {
            // Field starts at 1. Then +5 gives 6, -1 gives 5, *3 gives 15, /2 gives 7 by integer
            // division, %4 gives 3 and unary minus gives -3; each step calls the host operator.
            const string input = "function f(o) return -(((((o + 5) - 1) * 3) / 2) % 4) end";
            var result = Executor.EvaluateFunction<TestClass>(input, "f", new object[] {new TestClass()});
            Assert.Equal(-3L, result.Field);
            // Box<long> comes from the open generic registered as box, and its unary minus flips
            // Negated.
            Assert.True(Executor.EvaluateFunction<Box<long>>("function f(b) return -b end", "f", new object[] {new Box<long>()}).Negated);
        }

        [Fact]
        public void HostParametersTakeConvertedScriptValuesAndNoExtraArguments()
        {
            const string input = @"
function f(testClass o, l, a) return o.sum(l) + o.total({1, 2}) + o.second({5, 7}) + #a + #o.items end
function g(testClass o) return o.repeat('x', 2) end
function h(testClass o, x) return o.add(x, 2) end";
            var host = new TestClass();
            // sum turns the List<long> into long[] (3), total turns {1, 2} into ints (3), second
            // reads key 2 of {5, 7} (7), #a counts the ArrayList (2) and #o.items is 1: 16 in all.
            Assert.Equal(3L + 3 + 7 + 2 + 1, Executor.EvaluateFunction<long>(input, "f", new object[] {host, new List<long> {1, 2}, new ArrayList {1L, 2L}}));
            // The one-character string 'x' is converted to the char parameter.
            Assert.Equal("xx", Executor.EvaluateFunction<string>(input, "g", new object[] {host}));
            // x is 1, a number. The two-argument Add wants a string first and the other overloads
            // take one argument, so no overload fits and the call throws.
            Assert.Throws<ScriptRuntimeException>(() => Executor.EvaluateFunction(input, "h", new object[] {host, 1}));
        }

        [Fact]
        public void HostDelegatesAreCalledOnTheirTarget()
        {
            var offset = 5L;
            // add adds the captured offset 5, so g(2) gives 7; record runs on its list, which
            // receives 3.
            Func<long, long> add = x => x + offset;
            var list = new List<long>();
            Action<long> record = list.Add;
            Assert.Equal(7L, Executor.EvaluateFunction<long>("function f(g, r) r(3) return g(2) end", "f", new object[] {add, record}));
            Assert.Equal(new List<long> {3}, list);
        }

        [Fact]
        public void HostMethodReturningAnEnumeratorRunsAsACoroutine()
        {
            // The coroutine yields a host method that returns IEnumerator, and each of its values
            // comes out of the coroutine in turn.
            var coroutine = Executor.EvaluateFunctionCoroutine("coroutine gen() yield testObject.count() end", "gen");
            var values = new List<object>();
            while (coroutine.MoveNext())
                values.Add(coroutine.Current);
            // The expected values are boxed ints, so they must arrive without conversion to long.
            Assert.Equal(new object[] {1, 2}, values);
        }

        [Fact]
        public void BinderTypesMemberAccessFromTheDefinition()
        {
            // add(2) resolves to the long overload at binding: 1 + 2 + 1 = 4.
            Assert.Equal(4L, Executor.EvaluateScript<long>("local x = testObject.add(2) + 1 return x"));
            var unknownMember = Assert.Throws<ParseException>(() => Executor.EvaluateScript("return testObject.nothing"));
            Assert.Contains("No variable 'nothing' found on type", unknownMember.ErrorMessage);
            // add('a') binds to the string overload, and no operator subtracts a number from a
            // string.
            var wrongType = Assert.Throws<ParseException>(() => Executor.EvaluateScript("local x = testObject.add('a') - 1"));
            Assert.Contains("No binary operator", wrongType.ErrorMessage);
        }

        [Fact]
        public void HostCollectionsAreChangedInPlace()
        {
            // List indexes start at one, so l[1] becomes 1 + 3 = 4, and l[4] = 9 adds a fourth
            // entry. d['b'] is 10 + 1 = 11. pairs over l gives 18, pairs over d gives 21 and
            // ipairs over l gives 18 again, for 57 in all.
            const string input = @"
function f(l, d)
    l[1] = cast(l[1], 'number') + #l
    l[4] = 9
    d['b'] = cast(d['a'], 'number') + 1
    local sum = 0
    for k, v in pairs(l) do sum = sum + cast(v, 'number') end
    for k, v in pairs(d) do sum = sum + cast(v, 'number') end
    for k in ipairs(l) do sum = sum + cast(l[k], 'number') end
    return sum
end";
            var list = new List<long> {1, 2, 3};
            var dictionary = new Dictionary<string, long> {["a"] = 10};
            Assert.Equal(2 * (4L + 2 + 3 + 9) + 10 + 11, Executor.EvaluateFunction<long>(input, "f", new object[] {list, dictionary}));
            // Both host collections are changed in place.
            Assert.Equal(new List<long> {4, 2, 3, 9}, list);
            Assert.Equal(11L, dictionary["b"]);
        }

        [Fact]
        public void EnumDefinitionListsItsValues()
        {
            // The enum's members are listed in lower case, in declaration order.
            var definition = (UserDataBoundEnumDefinition) BoundTypeHandler.GetTypeDefinition("testEnum");
            Assert.Equal(new[] {"first", "second"}, definition.Properties.Keys);
        }

        [Fact]
        public void ValuesAreHandedBackAsHostTypes()
        {
            // The requested host type decides how a script table comes back: as a list, an array
            // or a string-keyed dictionary.
            Assert.Equal(new List<long> {1, 2}, Executor.EvaluateScript<List<long>>("return {1, 2}"));
            Assert.Equal(new[] {"a", "b"}, Executor.EvaluateScript<string[]>("return {'a', 'b'}"));
            var dictionary = Executor.EvaluateScript<Dictionary<string, long>>("return {a = 1, b = 2}");
            Assert.Equal(2L, dictionary["b"]);
            Assert.True(Executor.ParseInputAndEvaluate("flag = true").GetVariable<bool>("flag"));
        }
    }
}
