/*
 * Core functions callable from scripts, each exposed through a ScriptFunction attribute that names
 * it. Some attributes also name a static helper, PairsBindHandler or CastBindHelper. Such a helper
 * takes the bound argument expressions and returns a TypeContainer, which gives a result type from
 * the arguments alone. The instance methods then do the runtime work.
 */
using System;
using System.Globalization;
using Upsilon.BaseTypes;
using Upsilon.BaseTypes.Number;
using Upsilon.BaseTypes.ScriptTypeInterfaces;
using Upsilon.Binder;
using Upsilon.BoundTypes;
using Upsilon.Evaluator;

namespace Upsilon.StandardLibraries
{
    internal class BasicFunctions : ScriptLibrary
    {
        [ScriptFunction("assert",
            "Asserts that the parameter passed is true. Throws an exception if it is not true. Can take a message " +
            "to show in the exception, otherwise throws with message \"assertion failed!\"")]
        public void Assert(ScriptBoolean boolean)
        {
            // A failing assertion reuses Error, so it throws the same plain Exception type.
            if (!boolean)
            {
                Error(new ScriptString("assertion failed!"));
            }
        }
        
        public void Assert(ScriptBoolean boolean, ScriptString message)
        {
            if (!boolean)
            {
                Error(message);
            }
        }

        [ScriptFunction("error", "Throw an exception with given error message")]
        public void Error(ScriptString message)
        {
            // This is a plain Exception, not a ParseException, so Diagnostics.ThrowsOnError has no
            // bearing on it.
            throw new Exception(message.Value);
        }

        [ScriptFunction("ipairs",
            "Iterates over an iterable variable, like a table, until it encounters a nil value.", true, false, false,
            typeof(BasicFunctions), nameof(PairsBindHandler))]
        public UpTillNullPairsScriptIterator UpTillNullPairs(IIterable table)
        {
            return new UpTillNullPairsScriptIterator(table);
        }

        [ScriptFunction("pairs",
            "Iterates over an iterable variable, like a table, skipping all nil values.", true, false, false,
            typeof(BasicFunctions), nameof(PairsBindHandler))]
        public PairsScriptIterator Pairs(IIterable table)
        {
            return new PairsScriptIterator(table);
        }

        private static TypeContainer PairsBindHandler(BoundExpression[] expressions)
        {
            // With exactly one argument, the iterator takes that argument's value type, so
            // pairs(t) gets t's type; any other argument count yields Any.
            if (expressions.Length != 1)
                return BaseTypes.Type.Any;

            return expressions[0].ValueType;
        }

        [ScriptFunction("print", "Prints a message to the action given in the script options", true, true)]
        public void Print(Script script, ScriptType message)
        {
            // The value is converted to its host object before ToString, then handed to the
            // PrintResult action, which is Console.WriteLine unless the options replace it.
            script.Options.PrintResult(message.ToCSharpObject().ToString());
        }

        [ScriptFunction("require", "Loads a module from the module path, using the given script loader.", true, true)]
        public ScriptType Require(Script script, ScriptString fileName)
        {
            string objectName = fileName.Value;
            // After the first require the bound module comes from the cache, but its body is still
            // evaluated afresh on every call, as a continuation of the calling script.
            var boundScript = script.Options.ModuleHandler.GetModule(script, objectName);
            if (boundScript == null)
            {
                throw new Exception($"Unable to load module {objectName} at path {script.Options.ScriptLoader.ModulesPath}");
            }
            var subscript = Executor.ContinueWith(script, boundScript);
            var result = subscript.Evaluate();
            // A module with no result yields ScriptNull instead of a host null.
            return result != null ? result.ToScriptType() : new ScriptNull();
        }

        [ScriptFunction("tonumber", "Parses a string to a number.")]
        public ScriptNumber ToNumber(ScriptString obj)
        {
            string objValue = obj.Value;
            // A '.' selects double parsing, else long; "1e5" has no dot and goes to long.Parse,
            // which throws. Both parses read the text the same way on every culture.
            if (objValue.Contains("."))
            {
                return new ScriptNumberDouble(double.Parse(objValue, CultureInfo.InvariantCulture));
            }

            // For example, "42" gives a long 42 and "3.5" a double 3.5; a malformed string makes
            // the Parse call throw.
            return new ScriptNumberLong(long.Parse(objValue, CultureInfo.InvariantCulture));
        }

        [ScriptFunction("tostring", "Returns the string value of the given object.")]
        public ScriptString ToString(ScriptType obj)
        {
            return new ScriptString(obj.ToString());
        }

        [ScriptFunction("type", "Returns the type of the given object as a string.")]
        public ScriptString Type(ScriptType obj)
        {
            return new ScriptString(obj.Type.ToString());
        }

        [ScriptFunction("cast", "Casts an object to a given type.", true, false, false, typeof(BasicFunctions),
            nameof(CastBindHelper))]
        public ScriptType Cast(ScriptType obj, ScriptString typeName)
        {
            // At run time this does nothing: the value comes back unchanged, and only
            // CastBindHelper changes the static result type.
            return obj;
        }

        private static TypeContainer CastBindHelper(BoundExpression[] expressions)
        {
            if (expressions.Length != 2)
                return BaseTypes.Type.Any;

            // A type can be found only when the second argument is a string literal. A variable or
            // computed name gives Any, and so does a name with no type definition.
            if (expressions[1] is BoundLiteralExpression stringExpression &&
                stringExpression.ValueType == BaseTypes.Type.String)
            {
                var type = BoundTypeHandler.GetTypeDefinition((string) (ScriptString) stringExpression.Value);
                if (type == null)
                    return BaseTypes.Type.Any;

                return type.ScriptType;
            }

            return BaseTypes.Type.Any;
        }
    }
}
