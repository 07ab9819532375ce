/*
 * Converts parsed syntax trees into bound trees. It resolves each name against a chain of
 * BoundScope objects, gives each expression a value type, and logs most problems to a shared
 * Diagnostics object instead of throwing. A function body whose parameters lack type annotations
 * is held back as an UnboundFunctionExpression. It is bound at the first call whose argument types
 * fit, and every entry left in the queue is bound again at the end of BindScript. The mutable
 * Scope property is the shared state: if statements, loops, function bodies and deferred binding
 * each replace it with a child scope and restore the parent afterwards, so those pushes and pops
 * must stay paired. Table and userdata symbols carry member types that assignments through index
 * expressions update and later reads consult.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using Upsilon.BaseTypes;
using Upsilon.BaseTypes.Number;
using Upsilon.BoundTypes;
using Upsilon.Binder.VariableSymbols;
using Upsilon.Evaluator;
using Upsilon.Parser;

// ReSharper disable AssignmentInConditionalExpression
// ReSharper disable ExpressionIsAlwaysNull

namespace Upsilon.Binder
{
    /// <summary>
    /// One binder owns one scope chain and one queue of deferred functions. It can be disposed,
    /// which releases the current scope.
    /// </summary>
    public class Binder : IDisposable
    {
        /// <summary>
        /// Not readonly, because CreateWithSetScope assigns it in an object initializer after the
        /// private constructor has run.
        /// </summary>
        private Diagnostics _diagnostics;
	    /// <summary>
	    /// Supplies the module handler, the script loader's module path and the module dependency
	    /// list that a require call uses.
	    /// </summary>
	    private readonly Script _script;

        /// <summary>
        /// The innermost scope that binding currently happens in. Helpers push a child and must set
        /// it back to ParentScope when they finish.
        /// </summary>
        public BoundScope Scope { get; private set; }

	    /// <summary>
	    /// Filled by BindFunctionExpression and searched by name at call sites. BindScript binds
	    /// and then empties it.
	    /// </summary>
	    private readonly List<UnboundFunctionExpression> _unboundFunctions = new List<UnboundFunctionExpression>();

        /// <summary>
        /// Builds a fresh root scope with no parent from the supplied variables, so host-defined
        /// globals are visible to the script.
        /// </summary>
        public Binder(Diagnostics diagnostics, Dictionary<string, VariableSymbol> variables, Script script)
        {
            _diagnostics = diagnostics;
	        _script = script;

            Scope = new BoundScope(variables, null);
        }

        /// <summary>
        /// Leaves _diagnostics and Scope unset. CreateWithSetScope fills both before the binder is
        /// used.
        /// </summary>
        private Binder(Script script)
        {
	        _script = script;
        }

        /// <summary>
        /// Lets further code be bound into an existing scope, so variables defined by earlier
        /// binding stay visible to it.
        /// </summary>
        internal static Binder CreateWithSetScope(Diagnostics diagnostics, BoundScope scope, Script script)
        {
            return new Binder(script)
            {
                _diagnostics = diagnostics,
                Scope = scope
            };
        }

        /// <summary>
        /// After this call Scope is null, so BindScript, which reads Scope.ReturnType first, cannot
        /// be called on this binder again.
        /// </summary>
        public void Dispose()
        {
            Scope?.Dispose();
			Scope = null;

	        _unboundFunctions.Clear();
        }

        public BoundScript BindScript(string fileName, BlockStatementSyntax e)
        {
	        // A continued script or a required module shares this scope, but its returns are
	        // checked against its own returns only.
	        var outerReturnType = Scope.ReturnType;
	        // With Unknown as the starting type, the first return statement that has a known,
	        // non-Nil type fixes the expected return type for this script.
	        Scope.ReturnType = BaseTypes.Type.Unknown;
            // Binding the top-level block may add entries to _unboundFunctions, so the loop below
            // must run after it.
            var statement = BindStatement(e);

	        // Any deferred function not bound at a call site is bound here. Entries already bound
	        // at a call site are bound again. Each body gets a child of the current scope that
	        // holds its parameters, and parameters still typed Unknown are logged.
	        foreach (var unboundFunctionExpression in _unboundFunctions)
	        {
		        Scope = new BoundScope(Scope);

		        foreach (var boundVariableSymbol in unboundFunctionExpression.Parameters)
		        {
			        Scope.DefineLocalVariable(boundVariableSymbol.VariableSymbol);

			        if (boundVariableSymbol.VariableSymbol.TypeContainer == BaseTypes.Type.Unknown)
				        _diagnostics.LogUnknownVariableType(boundVariableSymbol.VariableSymbol.Name,
					        boundVariableSymbol.Span);
                }

		        // The bound block is stored on the same UnboundFunctionExpression object that
		        // already sits in the bound tree, so the tree picks up the body without being
		        // rebuilt.
		        unboundFunctionExpression.Block = (BoundBlockStatement) BindBlockStatement(unboundFunctionExpression.UnboundBlock);

		        // Pops the parameter scope so that the next queued function starts again from the
		        // script scope.
		        Scope = Scope.ParentScope;
	        }

			// Emptied so that a later BindScript call on this binder does not bind these bodies
			// again.
			_unboundFunctions.Clear();
	        // Restores the caller's expected return type, which was saved before the script's own
	        // returns could change it.
	        Scope.ReturnType = outerReturnType;

            // The returned script carries the scope, so its variables can be reused by
            // CreateWithSetScope or read by require.
            return new BoundScript(
                (BoundBlockStatement) statement, 
                e.Span, 
                Scope, 
                fileName, 
                _script);
        }

        /// <summary>
        /// Sends each statement kind to its binder. A break statement needs no binding, and any
        /// kind not listed throws NotImplementedException with the kind's name.
        /// </summary>
        private BoundStatement BindStatement(StatementSyntax s)
        {
            switch (s.Kind)
            {
                case SyntaxKind.ExpressionStatement:
                    return BindExpressionStatement((ExpressionStatementSyntax) s);
                case SyntaxKind.AssignmentStatement:
                    return BindAssignmentStatement((AssignmentStatementSyntax) s);
                case SyntaxKind.BlockStatement:
                    return BindBlockStatement((BlockStatementSyntax) s);
                case SyntaxKind.IfStatement:
                    return BindIfStatement((IfStatementSyntax) s);
                case SyntaxKind.ReturnStatement:
                    return BindReturnStatement((ReturnStatementSyntax) s);
	            case SyntaxKind.FunctionAssignmentStatement:
		            return BindFunctionAssignmentStatement((FunctionAssignmentStatementSyntax) s);
	            case SyntaxKind.TableAssignmentStatement:
		            return BindTableAssignmentStatement((TableAssigmentStatementSyntax) s);
	            case SyntaxKind.MultiAssignmentStatement:
		            return BindMultiAssignmentStatement((MultiAssignmentStatementSyntax) s);
	            case SyntaxKind.NumericForStatement:
		            return BindNumericForStatement((NumericForStatementSyntax) s);
	            case SyntaxKind.GenericForStatement:
		            return BindGenericForStatement((GenericForStatementSyntax) s);
	            case SyntaxKind.WhileStatement:
		            return BindWhileStatement((WhileStatementSyntax) s);
	            case SyntaxKind.YieldStatement:
		            return BindYieldStatement((YieldStatementSyntax) s);
                case SyntaxKind.BreakStatement:
                    return new BoundBreakStatement(s.Span);
                default:
                    throw new NotImplementedException(s.Kind.ToString());
            }
        }

        /// <summary>
        /// Sends each expression kind to its binder. A parser BadExpression becomes a bound bad
        /// expression without a new diagnostic. ScriptUnit leaves the switch and throws
        /// NotImplementedException, and any other unlisted kind throws ArgumentOutOfRangeException.
        /// </summary>
        private BoundExpression BindExpression(ExpressionSyntax e)
        {
            switch (e.Kind)
            {
                case SyntaxKind.UnaryExpression:
                    return BindUnaryExpression((UnaryExpressionSyntax) e);
                case SyntaxKind.BinaryExpression:
                    return BindBinaryExpression((BinaryExpressionSyntax) e);
                case SyntaxKind.LiteralExpression:
                    return BindLiteralExpression((LiteralExpressionSyntax)e);
                case SyntaxKind.ParenthesizedExpression:
                    return BindParenthesizedExpression((ParenthesizedExpressionSyntax) e);
                case SyntaxKind.VariableExpression:
                    return BindVariableExpression((VariableExpressionSyntax)e);
	            case SyntaxKind.FunctionCallExpression:
		            return BindFunctionCallExpression((FunctionCallExpressionSyntax) e);
				case SyntaxKind.TableExpression:
		            return BindTableExpression((TableExpressionSyntax) e);
	            case SyntaxKind.IndexExpression:
		            return BindIndexExpression((IndexExpressionSyntax) e);
	            case SyntaxKind.FullStopIndexExpression:
		            return BindFullStopIndexExpression((FullStopIndexExpressionSyntax) e);
	            case SyntaxKind.FunctionExpression:
		            return BindFunctionExpression((FunctionExpressionSyntax) e);
                case SyntaxKind.BadExpression:
                    return new BoundBadExpression(e.Span);
                case SyntaxKind.ScriptUnit:
                    break;
	            default:
                    throw new ArgumentOutOfRangeException();
			}

            throw new NotImplementedException(e.Kind.ToString());
        }

        private BoundExpression BindUnaryExpression(UnaryExpressionSyntax e)
        {
            // The operand is bound first because the operator is chosen from the operand's value
            // type.
            var boundOperand = BindExpression(e.Expression);

            // A bad operand makes the whole unary expression bad, so the error is not reported a
            // second time as an operator error.
            if (boundOperand.Kind == BoundKind.BoundBadExpression)
                return new BoundBadExpression(e.Span);

            var boundOperator = BoundUnaryOperator.Bind(e.Operator.Kind, boundOperand.ValueType);

            // When no operator fits the operand type, the error is logged and the operand itself
            // is returned. Binding then goes on with the operand's type in place of the result.
            if (boundOperator == null)
            {
                _diagnostics.LogUnknownUnaryOperator(e.Span, e.Operator.Kind, boundOperand.ValueType);
                return boundOperand;
            }

            return new BoundUnaryExpression(boundOperator, boundOperand, boundOperator.OutType, e.Span);
        }

        private BoundExpression BindBinaryExpression(BinaryExpressionSyntax e)
        {
            // Both sides are bound before either is checked, so diagnostics from the left and the
            // right are both logged.
            var boundLeft = BindExpression(e.Left);
            var boundRight = BindExpression(e.Right);

	        if (boundLeft.Kind == BoundKind.BoundBadExpression || boundRight.Kind == BoundKind.BoundBadExpression)
		        return new BoundBadExpression(e.Span);

            var boundOperator = BoundBinaryOperator.Bind(e.Operator.Kind, boundLeft.ValueType, boundRight.ValueType);

            // When no operator fits, the left operand stands in for the whole expression, so its
            // type flows into the enclosing expression.
            if (boundOperator == null)
            {
                _diagnostics.LogUnknownBinaryOperator(e.Span, e.Operator.Kind, boundLeft.ValueType, boundRight.ValueType);
                return boundLeft;
            }

            return new BoundBinaryExpression(boundOperator, boundLeft, boundRight, boundOperator.OutType, e.Span);
        }

        private BoundExpression BindLiteralExpression(LiteralExpressionSyntax e)
        {
            // The parser's raw value decides the script type. A long and a double stay as separate
            // number classes.
            var value = e.Value;
            ScriptType literalType = null;

            switch (value)
            {
                case double d:
                    literalType = new ScriptNumberDouble(d);
                    break;
                case long l:
                    literalType = new ScriptNumberLong(l);
                    break;
                case bool b:
                    literalType = new ScriptBoolean(b);
                    break;
                case string s:
                    literalType = new ScriptString(s);
                    break;
                case null:
                    literalType = new ScriptNull();
                    break;
                // An unexpected CLR type is logged, and the literal is still built with a null
                // value.
                default:
                    _diagnostics.LogUnknownType(e.Span);
                    break;
            }

            return new BoundLiteralExpression(literalType, e.Span);
        }

        private BoundExpression BindParenthesizedExpression(ParenthesizedExpressionSyntax e)
        {
            // Parentheses leave no node of their own in the bound tree.
            return BindExpression(e.Expression);
        }

        private BoundExpression BindFunctionCallExpression(FunctionCallExpressionSyntax e)
        {
            // Binds the callee and its arguments, then resolves the callee's symbol. That symbol
            // selects one of three paths: a script function, which may get its deferred body bound
            // now; a built-in such as require; or a userdata method.
            var boundFunctionExpression = BindExpression(e.Identifier);
	        // Stays Nil whenever none of the paths below decides a result type.
	        TypeContainer returnType = BaseTypes.Type.Nil;

	        // An Unknown callee, such as an untyped parameter, passes this check because its type
	        // may only be known at run time.
	        if (boundFunctionExpression.ValueType != BaseTypes.Type.Function && boundFunctionExpression.ValueType != BaseTypes.Type.Unknown)
	        {
                _diagnostics.LogError("Unknown function called.", e.Span);
				return new BoundBadExpression(e.Span);
	        }

            // All arguments are bound before the callee symbol is examined, because overload
            // choice and deferred binding both need the argument types.
            var parameters = ImmutableArray.CreateBuilder<BoundExpression>();

			foreach (var expressionSyntax in e.Parameters)
            {
	            var boundExpression = BindExpression(expressionSyntax);
                parameters.Add(boundExpression);
	        }

	        var resolvedVariable = ResolveVariable(boundFunctionExpression, _diagnostics);
	        // A null result is logged, but binding goes on. None of the type tests below match
	        // null, so the call keeps the Nil result type.
	        if (resolvedVariable == null)
	        {
				_diagnostics.LogError("Can't resolve variable", boundFunctionExpression.Span);
			}

			if (resolvedVariable is FunctionVariableSymbol function)
			{
				if (function is ScriptFunctionVariableSymbol scriptFunction)
				{
					// GetFirstValid picks the first overload option that accepts these argument
					// types. With no match, the result type stays Nil and validation below reports
					// the failure.
					if (scriptFunction.GetFirstValid(parameters.Select(x => x.ValueType).ToArray()) is ScriptFunctionVariableOption functionOption)
					{
						// An option whose body is already bound has a final ResultType. For a
						// deferred option this value is replaced if its body gets bound here.
						returnType = functionOption.ResultType;
						if(!functionOption.IsBound)
						{
							// A temporary child scope holds the parameters while the deferred body
							// is bound against the call-site types. It is popped again whether or
							// not a matching deferred function is found.
							Scope = new BoundScope(Scope);

							// The option's own parameter symbols take the argument types, so the
							// types stay on the option after this call.
							for (var i = 0; i < functionOption.Parameters.Length; i++)
							{
								var parameter = functionOption.Parameters[i];
								var argument = parameters[i];
								parameter.TypeContainer = argument.ValueType;
								Scope.DefineLocalVariable(parameter);
							}

							UnboundFunctionExpression unboundFunction = null;

							foreach (UnboundFunctionExpression unboundFunctionExpression in _unboundFunctions.Where(x => x.Name == function.Name))
							{
								// The first deferred function with this name and the call's
								// argument count whose declared parameter types fit the call is
								// taken.
								if (parameters.Count == unboundFunctionExpression.Parameters.Length &&
								    unboundFunctionExpression.Parameters.Select((x, j) => x.ValueType == BaseTypes.Type.Unknown ||
									    parameters[j].ValueType == BaseTypes.Type.Unknown || x.ValueType == parameters[j].ValueType).All(x => x))
								{
									// For example, a deferred f(a, b) with both parameters Unknown
									// matches the call f(1, "x"): the count is 2, and each
									// position accepts because its declared type is Unknown.
									unboundFunction = unboundFunctionExpression;
									break;
								}
							}

							if (unboundFunction != null)
							{
								// The body is bound against the call-site types. The result type
								// is then read from the temporary scope, where BindReturnStatement
								// records the type of returns made at that level.
								unboundFunction.Block = (BoundBlockStatement) BindBlockStatement(unboundFunction.UnboundBlock);
								returnType = Scope.ReturnType;
								Scope = Scope.ParentScope;

                                // Once the option is marked bound, later calls to it skip this
                                // block and use the stored result type.
                                functionOption.IsBound = true;
								functionOption.ResultType = returnType;
							}
							else Scope = Scope.ParentScope;
						}
					}
				}
				else
				{
					// Only a require whose first argument is a string literal loads a module at
					// bind time. Any other argument leaves the call to be checked like a normal
					// built-in.
					if (string.Equals(function.Name, "require") && parameters.Count > 0)
					{
						var expression = parameters[0];

						if (expression is BoundLiteralExpression literalExpression && literalExpression.Value.Type == BaseTypes.Type.String)
						{
							var module = literalExpression.Value.ToString();
							// The module name is recorded as a dependency whether or not the
							// module is found, and it is added only once.
							var script = _script.Options.ModuleHandler.GetModule(_script, module);

                            if (!_script.ModuleDependencies.Contains(module))
                                _script.ModuleDependencies.Add(module);

							if (script == null)
							{
                                // The error shows the absolute modules folder, resolved against
                                // the current directory.
                                var path = Path.GetFullPath(_script.Options.ScriptLoader.ModulesPath);
                                _diagnostics.LogError($"Can't find module '{module}' in folder '{path}'", expression.Span);
							}
							else
							{
								// Copies each of the module's non-local variables into the nearest
								// matching scope, so later code in this script can use the
								// module's globals by name.
								foreach (var variable in script.Scope.Variables)
								{
									if (variable.Value.Local) continue;

									Scope.AssignToNearest(variable.Value);
								}
							}
						}
					}

					// A built-in works out its result type from the bound arguments, for example
					// from the argument's type.
					if (resolvedVariable is InternalFunctionVariableSymbol internalFunction)
						returnType = internalFunction.GetResultType(parameters.ToArray());
				}

				// Runs for every function symbol, whichever path ran above. On failure the message
				// lists the argument types, such as 'number', 'string', and the call node is still
				// built.
				var valid = function.ValidateParameters(parameters.ToImmutable());

				if (!valid)
				{
					_diagnostics.LogError($"No valid function with name '{function.Name}' and parameter types {string.Join(", ", parameters.Select(x => $"'{x.ValueType}'"))} found", boundFunctionExpression.Span);
				}
			}

			// A method reached through member access resolves to a UserDataVariableSymbol whose
			// Parent is the owning type definition. The method is then found among the owner's
			// properties by its lower-cased name.
			if (resolvedVariable is UserDataVariableSymbol userData)
			{
				if (userData.Parent != null)
				{
					if (userData.Parent.Properties.TryGetValue(resolvedVariable.Name.ToLowerInvariant(), out var property))
					{
						if (property is UserDataBoundMethod methodDefinition)
						{
							// Validate picks the overload that fits the arguments, and that
							// overload's ResultType becomes the call's type.
							var option = methodDefinition.Validate(parameters.ToImmutable());

							if (option == null)
							{
								_diagnostics.LogError($"No valid function with name '{methodDefinition.Name}' and parameter types {string.Join(", ", parameters.Select(x => $"'{x.ValueType}'"))} found", boundFunctionExpression.Span);
							}
							else
							{
								returnType = option.ResultType;
							}
						}
					}
				}
			}

			// Apart from the non-function callee above, a call node is produced even when
			// diagnostics were logged, so binding of the enclosing code can go on.
			return new BoundFunctionCallExpression(boundFunctionExpression, parameters.ToImmutable(), e.Span, returnType);
        }

	    /// <summary>
	    /// Maps a bound expression to the symbol behind it, for use in call and member checks. Many
	    /// results are made-up symbols with an empty name. Diagnostics may be null, because every
	    /// log call here uses ?., so the method can be used without reporting anything. It returns
	    /// null when nothing can be resolved.
	    /// </summary>
	    public static VariableSymbol ResolveVariable(BoundExpression expression, Diagnostics diagnostics)
	    {
		    if (expression.Kind == BoundKind.VariableExpression)
		    {
			    var boundVariableExpression = (BoundVariableExpression) expression;

			    return boundVariableExpression.Variable.VariableSymbol;
		    }

		    if (expression.Kind == BoundKind.BoundFullstopIndexExpression)
		    {
			    var boundFullStopIndexExpression = (BoundFullStopIndexExpression) expression;

			    var innerExpression = boundFullStopIndexExpression.Expression;
			    // The object is resolved first, so for a.b.c the symbol of a is found, then b on
			    // it, then c on b.
			    var resolvedVariable = ResolveVariable(innerExpression, diagnostics);

			    if (resolvedVariable == null)
			    {
				    diagnostics?.LogError("Can't resolve variable", expression.Span);
			    }
			    else
			    {
				    if (resolvedVariable.TypeContainer == BaseTypes.Type.Table)
				    {
					    // A table's member symbols come straight from its tracked member map,
					    // keyed by the name after the full stop.
					    var tableVariableSymbol = (TableVariableSymbol) resolvedVariable;

					    return tableVariableSymbol.Variables[boundFullStopIndexExpression.Index];
				    }

				    if (resolvedVariable.TypeContainer == BaseTypes.Type.UserData)
				    {
					    var userData = (UserDataBoundTypeDefinition) ((UserDataVariableSymbol) resolvedVariable)
						    .BoundTypeDefinition;
					    // Userdata property names are stored in lower case, so obj.Name and
					    // obj.name find the same property.
					    if (userData.Properties.TryGetValue(boundFullStopIndexExpression.Index.ToLowerInvariant(), out var property))
					    {
						    // The property's declared userdata type name is preferred, and its CLR
						    // type is used when there is none. A known definition gives a userdata
						    // symbol whose parent is the owning definition, which the method check
						    // in BindFunctionCallExpression needs.
						    var typeDefinition = BoundTypeHandler.GetTypeDefinition(property.Type.UserData ?? property.ActualType);

						    if (typeDefinition != null)
						    {
							    return new UserDataVariableSymbol(boundFullStopIndexExpression.Index,
								    typeDefinition, true, userData);
						    }

						    // A property whose type has no definition still resolves, as a
						    // Nil-typed symbol, and only a warning is logged.
						    diagnostics?.LogWarning($"Can't resolve type '{property.Type}'",
							    boundFullStopIndexExpression.Span);

						    return new VariableSymbol(boundFullStopIndexExpression.Index, BaseTypes.Type.Nil,
							    true);
					    }

					    // After this warning, control falls through to the final return null, so
					    // callers then log that the variable cannot be resolved.
					    diagnostics?.LogWarning(
						    $"Can't resolve property '{boundFullStopIndexExpression.Index}' on type {userData.Name}",
						    boundFullStopIndexExpression.Span);
				    }
				    else if (resolvedVariable.TypeContainer == BaseTypes.Type.Unknown)
				    {
						// Untyped function parameters are made as Unknown-typed userdata symbols,
						// so this branch can still find members on them when a definition is
						// attached.
						if (resolvedVariable is UserDataVariableSymbol userDataVariableSymbol)
						{
							var userDataDefinition = userDataVariableSymbol.BoundTypeDefinition;
							if (userDataDefinition is UserDataBoundTypeDefinition userDataBoundTypeDefinition)
							{
								var property =
									userDataBoundTypeDefinition.Properties[boundFullStopIndexExpression.Index.ToLowerInvariant()];
								var actualDefinition = BoundTypeHandler.GetTypeDefinition(property.ActualType);

								return new UserDataVariableSymbol(boundFullStopIndexExpression.Index, actualDefinition, true,
									userDataBoundTypeDefinition);
							}
						}

						// Any other Unknown object resolves to a Nil placeholder, so calls on it
						// are not reported as unresolved.
						return new VariableSymbol(boundFullStopIndexExpression.Index, BaseTypes.Type.Nil, true);
				    }
			    }
		    }
		    else if (expression.Kind == BoundKind.BoundIndexExpression)
		    {
			    var boundIndexExpression = (BoundIndexExpression)expression;
			    var boundExpressionIdentifier = boundIndexExpression.Identifier;

				// The indexed object is resolved first, in the same way as for the full-stop case.
				var resolvedVariable = ResolveVariable(boundExpressionIdentifier, diagnostics);

				if (resolvedVariable == null)
				{
					diagnostics?.LogError("Can't resolve variable", expression.Span);
				}
				else
				{
					if (resolvedVariable.TypeContainer == BaseTypes.Type.Table)
                    {
                        var tableVariableSymbol = (TableVariableSymbol)resolvedVariable;

                        if (boundIndexExpression.Index is BoundLiteralExpression literal)
                        {
                            // A number or string literal key is looked up by its text, so t[1] and
                            // t["1"] reach the same member. A member that is missing or local is
                            // logged and yields an Unknown symbol.
                            if (literal.Value.Type == BaseTypes.Type.Number || literal.Value.Type == BaseTypes.Type.String)
                            {
                                var identifier = literal.Value.ToString();

                                if (!tableVariableSymbol.Variables.TryGetValue(identifier, out var variable) || variable.Local)
                                {
                                    diagnostics?.LogError($"No variable '{identifier}' found in table.", expression.Span);

                                    return new VariableSymbol("", BaseTypes.Type.Unknown, true);
                                }

                                return new VariableSymbol("", variable.TypeContainer, true);
                            }
                        }

						// For keys that are not literals, a two-part composite type gives the
						// value type in its second slot. Otherwise the index expression's own type
						// is used.
						if (tableVariableSymbol.TypeContainer is CompositeTypeContainer composite)
							return new VariableSymbol("", composite.Types[1], true);

						return new VariableSymbol("", expression.ValueType, true);
                    }


					// Indexing an untyped object gives a Nil placeholder instead of null.
					if (resolvedVariable.TypeContainer == BaseTypes.Type.Unknown)
						return new VariableSymbol("", BaseTypes.Type.Nil, true);
                }
		    }
		    else if (expression.Kind == BoundKind.BoundFunctionCallExpression)
		    {
				// A call that returns a named userdata type gets a symbol with that type's
				// definition, so members of the result, as in f().x, can be resolved.
				if (expression.ValueType == BaseTypes.Type.UserData)
				{
					var userData = expression.ValueType.UserData;

					if (!string.IsNullOrEmpty(userData))
					{
						var definition = BoundTypeHandler.GetTypeDefinition(userData);

						return new UserDataVariableSymbol("", definition, true);
					}
				}

			    return new VariableSymbol("", expression.ValueType, true);
		    }
		    else if (expression.ValueType == BaseTypes.Type.Unknown)
			    return new VariableSymbol("", BaseTypes.Type.Nil, true);

		    return null;
	    }

		private BoundExpression BindVariableExpression(VariableExpressionSyntax e)
        {
            var name = e.Identifier.Name;

            // Reads pass true here, unlike local declarations in TryBindVariable. An unknown name
            // is logged and turns into a bad expression, which enclosing unary and binary
            // expressions pass on.
            if (!Scope.TryGetVariable(name, true, out var variable))
            {
                _diagnostics.LogUnknownVariable(e.Identifier.Span, name);
                return new BoundBadExpression(e.Span);
            }

	        // Marked as not new, because this is a read and not a declaration.
	        var boundVariableSymbol = new BoundVariableSymbol(variable, false, e.Identifier.Span);

	        return new BoundVariableExpression(boundVariableSymbol, e.Span);
        }

        private BoundExpressionStatement BindExpressionStatement(ExpressionStatementSyntax s)
        {
            var expression = BindExpression(s.Expression);
            return new BoundExpressionStatement(expression, s.Span);
        }

        /// <summary>
        /// Finds or creates the symbol for an assignment target and reconciles its type with the
        /// assigned value. It returns null when nothing should be assigned to; isNew tells the
        /// caller a symbol was just created.
        /// </summary>
        private (VariableSymbol variable, bool isNew) TryBindVariable(string name, bool isLocal, BoundExpression assignment, string[] commentData)
        {
            // The name "_" discards the value. No symbol is looked up or defined.
            if (name == "_") return (null, false);

            var isNew = false;
            // For a local declaration the flag is false, while reads pass true, so a local can be
            // created even where a read would find an outer variable with the same name.
            if (!Scope.TryGetVariable(name, !isLocal, out var variable))
            {
                if (assignment.ValueType == BaseTypes.Type.Table)
                {
                    // A table constructor gives the new symbol its member map. Another table
                    // variable gives that variable's member map, so later member reads through the
                    // new name see the same members. Any other table-valued expression gives a
                    // table symbol with no known members.
                    if (assignment.Kind == BoundKind.BoundTableExpression)
                    {
                        variable = new TableVariableSymbol(name, isLocal,
                            ((BoundTableExpression)assignment).Expressions, assignment.ValueType);
                    }
                    else if (assignment.Kind == BoundKind.VariableExpression)
                    {
                        variable = new TableVariableSymbol(name, isLocal,
                            ((TableVariableSymbol) ((BoundVariableExpression)assignment).Variable.VariableSymbol).Variables,
                            assignment.ValueType);
                    }
					else
					{
						variable = new TableVariableSymbol(name, isLocal, assignment.ValueType);
					}
                }
                else if (assignment.ValueType == BaseTypes.Type.UserData)
                {
					var userData = assignment.ValueType.UserData;

					// A userdata value with no type name is recorded as Nil. A type name with no
					// definition keeps the userdata type but has no members to resolve.
					if (string.IsNullOrEmpty(userData))
					{
						variable = new VariableSymbol(name, BaseTypes.Type.Nil, isLocal);
					}
					else
					{
						var definition = BoundTypeHandler.GetTypeDefinition(userData);

						if (definition != null)
						{
							variable = new UserDataVariableSymbol(name, BoundTypeHandler.GetTypeDefinition(userData), isLocal);
						}
						else
						{
							variable = new VariableSymbol(name, assignment.ValueType, isLocal);
						}
					}
                }
                else
                {
                    variable = new VariableSymbol(name, assignment.ValueType, isLocal);
                }

                // Comment data is attached only when a symbol is created. Assigning to an existing
                // name leaves its comments unchanged.
                variable.CommentValue = commentData;

                // Locals go into the current scope. Other names are handed to AssignToNearest,
                // which chooses the scope in the chain that receives them.
                if (isLocal) Scope.DefineLocalVariable(variable);
                else Scope.AssignToNearest(variable);
	            isNew = true;
            }
            else
            {
                if (assignment.ValueType != variable.TypeContainer)
                {
                    // Nil on either side lets the variable take the new type. So x = nil followed
                    // by x = 5 ends with x typed Number, and x = nil on a Number variable turns it
                    // Nil.
                    if (variable.TypeContainer == BaseTypes.Type.Nil || assignment.ValueType == BaseTypes.Type.Nil)
                    {
						variable.TypeContainer = assignment.ValueType;
                    }
                    else if (variable.TypeContainer == BaseTypes.Type.Unknown)
                    {
                        variable.TypeContainer = assignment.ValueType;
                    }
                    else
                    {
                        // Types flow backwards here. With x typed Number, the statement x = p,
                        // where p is an Unknown variable, makes p Number.
                        if(assignment.ValueType == BaseTypes.Type.Unknown && assignment is BoundVariableExpression boundVariableExpression)
                            boundVariableExpression.Variable.VariableSymbol.TypeContainer = variable.TypeContainer;
                        else if (assignment.ValueType != BaseTypes.Type.Unknown)
                        {
                            // Two known types that differ, for example a Number variable given a
                            // String, are logged. Returning null turns the whole statement into a
                            // bad one.
                            _diagnostics.LogCannotConvert(assignment.ValueType, variable.TypeContainer, assignment.Span);
                            return (null, false);
                        }
                    }
                }
            }

            return (variable, isNew);
        }

        private BoundStatement BindAssignmentStatement(AssignmentStatementSyntax e)
        {
            // Only plain names are handled here. Indexed targets arrive as
            // TableAssignmentStatement, and anything else becomes a bad statement.
            if (e.Identifier.Kind == SyntaxKind.VariableExpression)
            {
                var identifier = (VariableExpressionSyntax)e.Identifier;

                var name = identifier.Identifier.Name;
                // The value is bound before the target is looked up, so in local x = x the
                // right-hand x is whichever x existed before this statement.
                var boundAssignment = BindExpression(e.Expression);

                var isLocal = e.LocalToken != null;

				var (variable, isNew) = TryBindVariable(name, isLocal, boundAssignment, e.CommentData);

                if (variable != null)
                {
                    // This happens when the value's type was Unknown, for example a copy of an
                    // untyped parameter. The statement is still bound.
                    if (variable.TypeContainer == BaseTypes.Type.Unknown)
                    {
						_diagnostics.LogUnknownVariableType(variable.Name, identifier.Span);
                    }

                    var boundVariableSymbol = new BoundVariableSymbol(variable, isNew, identifier.Span);

                    return new BoundVariableAssignment(boundVariableSymbol, boundAssignment, isLocal, e.Span);
                }
            }

            return new BoundExpressionStatement(new BoundBadExpression(e.Span), e.Span);
        }

        private BoundStatement BindMultiAssignmentStatement(MultiAssignmentStatementSyntax s)
        {
			var variables = new List<VariableSymbol>();
            // The single value expression is bound once, and every name is reconciled against its
            // type, so in a, b = f() both a and b take f's result type.
            var boundExpression = BindExpression(s.Expression);

            var isLocal = s.LocalKeyword != null;

            foreach (var identifier in s.Identifiers)
	        {
		        var (variable, _) = TryBindVariable(identifier.Name, isLocal, boundExpression, null);

				if (variable != null && variable.TypeContainer == BaseTypes.Type.Unknown)
				{
					_diagnostics.LogUnknownVariableType(variable.Name, identifier.Span);
				}

				// Null entries, from "_" or from a failed conversion, are kept so that each
				// position still lines up with its identifier.
				variables.Add(variable);
			}

            return new BoundMultiAssignmentStatement(variables.ToImmutableArray(), boundExpression, s.Span);
        }

        /// <summary>
        /// A block opens no scope of its own. Each caller pushes and pops the scope around it.
        /// </summary>
        private BoundStatement BindBlockStatement(BlockStatementSyntax e)
        {
            var statements = ImmutableArray.CreateBuilder<BoundStatement>();

            foreach (var statement in e.Statements)
            {
                var boundStatement = BindStatement(statement);

                statements.Add(boundStatement);
            }

            return new BoundBlockStatement(statements.ToImmutable(), e.Span);
        }

        private BoundStatement BindIfStatement(IfStatementSyntax e)
        {
            // The condition and the then-block share one child scope, so names declared in that
            // block are dropped before else and elseif are bound.
            Scope = new BoundScope(Scope);

            var boundCondition = BindExpressionStatement(e.Condition);

            // An Unknown condition is accepted without a diagnostic, because its type may only be
            // known at run time.
            if (boundCondition.Expression.ValueType != BaseTypes.Type.Boolean && boundCondition.Expression.ValueType != BaseTypes.Type.Unknown)
                _diagnostics.LogError("Condition for if statement should be a boolean.", boundCondition.Span);

            var ifStatement = BindBlockStatement(e.Block);

            Scope = Scope.ParentScope;

            // Each elseif link is bound by a recursive call after the previous scope is popped, so
            // every link gets its own scope.
            if (e.NextElseIfStatement != null)
            {
                var boundElseIf = BindIfStatement(e.NextElseIfStatement);
                return new BoundIfStatement(boundCondition, (BoundBlockStatement) ifStatement, (BoundIfStatement) boundElseIf, e.Span);
            }

            if (e.ElseStatement == null)
                return new BoundIfStatement(boundCondition, (BoundBlockStatement) ifStatement, e.Span);

            // The else block gets a fresh child scope that is separate from the then-block's
            // scope.
            Scope = new BoundScope(Scope);

            var elseStatement = BindBlockStatement(e.ElseStatement.Block);
            var boundElse = new BoundElseStatement((BoundBlockStatement) elseStatement, e.Span);

            Scope = Scope.ParentScope;

            return new BoundIfStatement(boundCondition, (BoundBlockStatement) ifStatement, boundElse, e.Span);
        }

	    /// <summary>
	    /// Parameters with no type annotation get an Unknown-typed symbol, so the body waits for a
	    /// call to give them types; an unknown type name is logged and becomes Nil.
	    /// functionName is the name that deferred calls later match on, and it is null
	    /// for anonymous functions.
	    /// </summary>
	    private BoundExpression BindFunctionExpression(FunctionExpressionSyntax e, string functionName = null)
	    {
			// The function scope is a child of the scope where the function is written, and the
			// parameters are defined in it.
			var functionScope = new BoundScope(Scope);

		    var parameters = ImmutableArray.CreateBuilder<BoundVariableSymbol>();

		    foreach (var parameterToken in e.Parameters)
		    {
			    VariableSymbol variableSymbol;

			    if (parameterToken.TypeName != null)
			    {
					var type = BoundTypeHandler.GetTypeDefinition(parameterToken.TypeName.Name);

					if (type == null)
					{
						_diagnostics.LogError($"Unknown type name '{parameterToken.TypeName.Name}'", parameterToken.Span);
						variableSymbol = new UserDataVariableSymbol(parameterToken.IdentifierName.Name, BaseTypes.Type.Nil, true);
					}
					else if (type.ScriptType == BaseTypes.Type.Table)
					{
						// A table annotation gives a table whose key and value types are both Nil,
						// so indexing it yields Nil and no members are tracked.
						variableSymbol = new TableVariableSymbol(parameterToken.IdentifierName.Name, true, new CompositeTypeContainer(ImmutableArray.ToImmutableArray(new TypeContainer[] { BaseTypes.Type.Nil, BaseTypes.Type.Nil })));
					}
					else
					{
						variableSymbol = new UserDataVariableSymbol(parameterToken.IdentifierName.Name, type, true);
					}
			    }
			    else
			    {
				    variableSymbol = new UserDataVariableSymbol(parameterToken.IdentifierName.Name, BaseTypes.Type.Unknown, true);
			    }

				parameters.Add(new BoundVariableSymbol(variableSymbol, true, parameterToken.Span));
			    functionScope.DefineLocalVariable(variableSymbol);
		    }

			// This also holds for a function with no parameters, because All is true on an empty
			// list, so such a body is bound at once.
			if (parameters.All(x => x.ValueType != BaseTypes.Type.Unknown))
		    {
			    Scope = functionScope;

				var block = BindBlockStatement(e.Block);
			    // The return type is read from the function scope, where BindReturnStatement has
			    // recorded the body's return types.
			    var returnType = Scope.ReturnType;

			    Scope = Scope.ParentScope;

			    return new BoundFunctionExpression(parameters.ToImmutable(), (BoundBlockStatement) block, e.Span, functionScope, returnType, e.IsCoroutine);
		    }

			// Otherwise the body waits in the queue. The returned node stands in the tree, and its
			// block is filled in later by a call site or by BindScript.
			var unboundExpression = new UnboundFunctionExpression(parameters.ToImmutable(), e.Block, e.Span, functionScope, functionName, e.IsCoroutine);
			_unboundFunctions.Add(unboundExpression);

			return unboundExpression;
		}

		private BoundStatement BindFunctionAssignmentStatement(FunctionAssignmentStatementSyntax e)
	    {
		    var name = e.Identifier.Name;
            var isLocal = e.LocalToken != null;
			var functionScope = new BoundScope(Scope);

		    // The name is passed on so that deferred calls can later find this body by name.
		    var expressionSyntax = BindFunctionExpression(e.FunctionExpression, name);
		    var boundExpression = (BoundFunctionExpression) expressionSyntax;

		    var parameters = ImmutableArray.CreateBuilder<VariableSymbol>();
		    foreach (var boundVariableSymbol in boundExpression.Parameters)
		    {
			    // Each parameter gets a plain local copy that carries the bound parameter's type.
			    // These copies become the parameter list of the function option.
			    var variableSymbol = new VariableSymbol(boundVariableSymbol.VariableSymbol.Name, boundVariableSymbol.VariableSymbol.TypeContainer, true);
			    parameters.Add(variableSymbol);
			    functionScope.DefineLocalVariable(variableSymbol);
		    }

		    var comments = new List<string>();
		    if (e.CommentData != null)
		    {
			    comments.AddRange(e.CommentData);
		    }

		    // Local definitions use the same narrower lookup flag as TryBindVariable.
		    if (!Scope.TryGetVariable(name, !isLocal, out var variable))
		    {
			    // A new name gets a function symbol with a single option. IsBound is false for a
			    // deferred body, so the first call that matches binds it.
			    var scriptFunctionVariableSymbol = new ScriptFunctionVariableSymbol(name, isLocal, parameters.ToImmutable(), boundExpression.ReturnType, boundExpression.IsCoroutine);
				variable = scriptFunctionVariableSymbol;

				((ScriptFunctionVariableOption)scriptFunctionVariableSymbol.FunctionOption[0]).IsBound = !(boundExpression is UnboundFunctionExpression);
				// For a deferred body this is still the placeholder return type, and the binding
				// call site later replaces it.
				scriptFunctionVariableSymbol.FunctionOption[0].ResultType = boundExpression.ReturnType;

				variable.CommentValue = comments.ToArray();

			    if (isLocal) Scope.DefineLocalVariable(variable);
			    else Scope.AssignToNearest(variable);
		    }
		    else
		    {
			    // A Nil or Unknown variable is retyped as Function. Any other non-function type
			    // cannot take a function, so the error is logged and the statement becomes bad.
			    if (variable.TypeContainer != BaseTypes.Type.Function)
			    {
				    if (variable.TypeContainer == BaseTypes.Type.Nil || variable.TypeContainer == BaseTypes.Type.Unknown)
				    {
					    variable.TypeContainer = BaseTypes.Type.Function;
				    }
				    else
				    {
                        _diagnostics.LogCannotConvert(BaseTypes.Type.Function, variable.TypeContainer, e.Span);
                        return new BoundExpressionStatement(new BoundBadExpression(e.Span), e.Span);
				    }
			    }
			    else
			    {
				    // Defining a script function again under the same name adds an overload. Call
				    // sites choose among the overloads by argument types through GetFirstValid.
				    if (variable is ScriptFunctionVariableSymbol scriptFunctionVariableSymbol)
				    {
						var option = new ScriptFunctionVariableOption(boundExpression.ReturnType, parameters.ToImmutable()) { IsBound = !(boundExpression is UnboundFunctionExpression) };
						scriptFunctionVariableSymbol.FunctionOption.Add(option);
					}
			    }
		    }

		    return new BoundFunctionAssignmentStatement(variable, boundExpression, e.Span);
	    }

        private BoundStatement BindReturnStatement(ReturnStatementSyntax e)
        {
            // A bare return has no expression and leaves the recorded return type unchanged.
            if (e.Expression == null)
                return new BoundReturnStatement(null, e.Span);

            var expression = BindExpression(e.Expression);

            // The check runs only when both the new type and the recorded type are known and not
            // Nil. For example, return 1 followed by return "a" in the same scope logs an error on
            // the second return.
            if (expression.ValueType != BaseTypes.Type.Unknown && expression.ValueType != BaseTypes.Type.Nil && Scope.ReturnType != BaseTypes.Type.Unknown && Scope.ReturnType != BaseTypes.Type.Nil)
            {
                if (expression.ValueType != Scope.ReturnType)
                {
	                _diagnostics.LogError(
		                $"Can't return type '{expression.ValueType}' from this scope, earlier in the" +
		                $" scope a return type of '{Scope.ReturnType}' is defined.", e.Span);
                }
            }

            // The scope's return type is overwritten even after a mismatch, so in that example
            // String becomes the type that later returns are checked against.
            if (expression.ValueType != BaseTypes.Type.Unknown && expression.ValueType != BaseTypes.Type.Nil)
                Scope.ReturnType = expression.ValueType;

            return new BoundReturnStatement(expression, e.Span);
        }

	    private BoundExpression BindTableExpression(TableExpressionSyntax e)
	    {
		    // Entries are bound as statements inside a read-only scope that wraps the enclosing
		    // one. A named entry such as x = 1 is therefore defined in that wrapper, not in the
		    // enclosing scope.
		    var statements = ImmutableArray.CreateBuilder<BoundStatement>();

            var oldScope = Scope;
		    Scope = BoundScope.WithReadOnlyScope(oldScope);

		    var autoIndexedExpressions = new Dictionary<string, VariableSymbol>();
            var autoIndexCounter = 0;

		    foreach (var expression in e.Expressions)
		    {
			    var boundStatement = BindStatement((StatementSyntax) expression);

				// Positional entries are numbered from 1 and keyed by the number's text. In {10, x
				// = "a", 20}, keys "1" and "2" get Number, and x comes from the scope merge below.
				if (boundStatement.Kind == BoundKind.BoundExpressionStatement)
				{
					var boundExpressionStatement = (BoundExpressionStatement) boundStatement;

				    autoIndexCounter++;
					autoIndexedExpressions.Add(autoIndexCounter.ToString(), new VariableSymbol(autoIndexCounter.ToString(), boundExpressionStatement.Expression.ValueType, false));
				}

			    statements.Add(boundStatement);
			}

			// The auto-numbered entries are merged with the names defined in the read-only scope
			// to give the table's full member map.
			autoIndexedExpressions = autoIndexedExpressions.Union(Scope.Variables).ToDictionary(k => k.Key, v => v.Value);

		    // The wrapper scope is kept on the node together with the member map.
		    var readOnlyScope = Scope;
		    Scope = oldScope;

			return new BoundTableExpression(autoIndexedExpressions, statements.ToImmutable(), e.Span, readOnlyScope);
	    }

	    private BoundExpression BindIndexExpression(IndexExpressionSyntax e, bool isAssignment = false)
	    {
		    // Both the object and the key are bound before the object's type picks a case.
		    var expression = BindExpression(e.Expression);
		    var indexExpression = BindExpression(e.Index);

			switch (expression.ValueType.Type)
			{
				case BaseTypes.Type.Table:
				{
					// An assignment target skips member checks so that new keys can be written.
					// Its type stays Nil, and the assigned value's type is recorded by
					// BindTableAssignmentStatement instead.
					if (isAssignment)
					{
						return new BoundIndexExpression(expression, indexExpression, BaseTypes.Type.Nil, e.Span);
					}

					// A table constructor indexed by a literal is checked against its member map.
					// A missing or local member is logged, and the result falls through to Nil.
					if (expression.Kind == BoundKind.BoundTableExpression &&
					    indexExpression.Kind == BoundKind.BoundLiteralExpression)
					{
						var boundTableExpression = (BoundTableExpression) expression;
						var boundLiteralExpression = (BoundLiteralExpression) indexExpression;

						var members = boundTableExpression.Expressions;

						if (members.TryGetValue(boundLiteralExpression.Value.ToString(), out var symbol) && !symbol.Local)
						{
							return new BoundIndexExpression(expression, indexExpression, symbol.TypeContainer, e.Span);
						}

						_diagnostics.LogError($"No variable '{boundLiteralExpression.Value}' found in table.",
							e.Span);
					}
					else if (expression.Kind == BoundKind.VariableExpression &&
					         indexExpression.Kind == BoundKind.BoundLiteralExpression &&
					         ((BoundVariableExpression) expression).Variable.VariableSymbol is TableVariableSymbol)
					{
						var boundVariableExpression = (BoundVariableExpression) expression;
						var boundVariableSymbol = boundVariableExpression.Variable;
						var boundLiteralExpression = (BoundLiteralExpression) indexExpression;

						var tableVariableSymbol = (TableVariableSymbol) boundVariableSymbol.VariableSymbol;

						// A table variable whose members are not tracked gives Nil without
						// reporting a missing member.
						if (!tableVariableSymbol.ContentAware)
						{
							return new BoundIndexExpression(expression, indexExpression, BaseTypes.Type.Nil, e.Span);
						}

						var members = tableVariableSymbol.Variables;

						if (members.TryGetValue(boundLiteralExpression.Value.ToString(), out var symbol) && !symbol.Local)
						{
							return new BoundIndexExpression(expression, indexExpression, symbol.TypeContainer, e.Span);
						}

						_diagnostics.LogError(
							$"No variable '{boundLiteralExpression.Value}' found in table '{boundVariableSymbol.VariableSymbol.Name}'.",
							e.Span);
					}
					else
					{
						// Any other table indexing takes the value type from a two-part composite
						// type when there is one, and Nil otherwise.
						if (expression.ValueType is CompositeTypeContainer composite)
							return new BoundIndexExpression(expression, indexExpression, composite.Types[1], e.Span);
					}

					return new BoundIndexExpression(expression, indexExpression, BaseTypes.Type.Nil, e.Span);
				}
				// Userdata, Nil and Unknown objects accept any key and give Nil, because their
				// members are not checked here.
				case BaseTypes.Type.UserData:
				case BaseTypes.Type.Nil:
				case BaseTypes.Type.Unknown:
					return new BoundIndexExpression(expression, indexExpression, BaseTypes.Type.Nil, e.Span);
				// Indexing a string with a number gives a String. Every other combination, such as
				// indexing a number, is logged and made bad.
				case BaseTypes.Type.String when (indexExpression.ValueType == BaseTypes.Type.Number):
					return new BoundIndexExpression(expression, indexExpression, BaseTypes.Type.String, e.Span);
			}

			_diagnostics.LogInvalidIndexExpression(expression.ValueType, indexExpression.ValueType, e.Span);
			return new BoundBadExpression(e.Span);
	    }

		private BoundExpression BindFullStopIndexExpression(FullStopIndexExpressionSyntax e, bool isAssignment = false)
	    {
		    // The index is a bare name, so it needs no binding. Only the object's type chooses the
		    // case.
		    var expression = BindExpression(e.Expression);
		    var index = e.Index.Name;

		    switch (expression.ValueType.Type)
		    {
				case BaseTypes.Type.Table:
				{
					if (isAssignment)
					{
						return new BoundFullStopIndexExpression(expression, index, BaseTypes.Type.Nil, e.Span);
					}

					// A table constructor is checked against its own member map. If the member is
					// missing, the error is logged and the later checks still run.
					if (expression.Kind == BoundKind.BoundTableExpression)
					{
						var boundTableExpression = (BoundTableExpression)expression;

						if (boundTableExpression.Expressions.TryGetValue(index, out var symbol) && !symbol.Local)
						{
							return new BoundFullStopIndexExpression(boundTableExpression, index, symbol.TypeContainer,
								e.Span);
						}

						_diagnostics.LogError($"No variable '{index}' found in table.",
							e.Span);
					}

					// A variable that only took a table later, having been nil, has no tracked
					// contents.
					if (expression.Kind == BoundKind.VariableExpression &&
					    ((BoundVariableExpression) expression).Variable.VariableSymbol is TableVariableSymbol)
					{
						// Members of a table variable come from its tracked map. Missing or local
						// members are logged, and the result is Nil.
						var boundVariableExpression = (BoundVariableExpression)expression;

						var boundVariableSymbol = boundVariableExpression.Variable;

						var members = ((TableVariableSymbol)boundVariableSymbol.VariableSymbol).Variables;

						if (members.TryGetValue(index, out var symbol) && !symbol.Local)
						{
							return new BoundFullStopIndexExpression(boundVariableExpression, index,
								symbol.TypeContainer, e.Span);
						}

						_diagnostics.LogError(
							$"No variable '{index}' found in table '{boundVariableSymbol.VariableSymbol.Name}'.",
							e.Span);
					}

					return new BoundFullStopIndexExpression(expression, index, BaseTypes.Type.Nil, e.Span);
				}

				case BaseTypes.Type.UserData:
				{
					if(isAssignment)
						return new BoundFullStopIndexExpression(expression, index, BaseTypes.Type.Nil, e.Span);

					// The object is resolved to a symbol so that its type definition, and from it
					// the property type, can be found.
					var resolvedVariable = ResolveVariable(expression, _diagnostics);

					if (resolvedVariable == null)
					{
						_diagnostics.LogError("Can't resolve variable", expression.Span);
					}
					else
					{
						if (resolvedVariable is UserDataVariableSymbol userDataVariableSymbol)
						{
							var userDataDefinition = (UserDataBoundTypeDefinition) userDataVariableSymbol.BoundTypeDefinition;
							// Property names are matched in lower case, so member access on
							// userdata does not depend on letter case.
							if (userDataDefinition.Properties.TryGetValue(index.ToLowerInvariant(), out var property))
							{
								return new BoundFullStopIndexExpression(expression, index, property.Type, e.Span);
							}

							_diagnostics.LogError($"No variable '{index}' found on type '{userDataDefinition.Name}'.",
								e.Span);
						}
					}
					return new BoundFullStopIndexExpression(expression, index, BaseTypes.Type.Nil, e.Span);
				}

				// Members of an Unknown object cannot be checked, so the member gets Nil.
				case BaseTypes.Type.Unknown:
				{
					return new BoundFullStopIndexExpression(expression, index, BaseTypes.Type.Nil, e.Span);
				}

				// Any member name on a string is accepted and typed String.
				case BaseTypes.Type.String:
				{
					return new BoundFullStopIndexExpression(expression, index, BaseTypes.Type.String, e.Span);
				}
		    }

		    // All other object types, such as numbers, are logged as an invalid index with a
		    // String key.
		    _diagnostics.LogInvalidIndexExpression(expression.ValueType, BaseTypes.Type.String, e.Span);
		    return new BoundBadExpression(e.Span);
	    }

	    private BoundStatement BindTableAssignmentStatement(TableAssigmentStatementSyntax e)
	    {
		    // The value is bound first, so its type can be recorded on the table member that is
		    // written.
		    var boundAssignment = BindExpression(e.Expression);

			BoundExpression assignment;

		    // A target the parser could not read becomes a bad statement at once.
		    if (e.TableExpression.Kind == SyntaxKind.BadExpression)
			    return new BoundExpressionStatement(new BoundBadExpression(e.Span), e.Span);

		    if (e.TableExpression.Kind == SyntaxKind.IndexExpression)
		    {
			    // The target is bound in assignment mode, so writing a key that does not exist yet
			    // is not reported as missing.
			    var expression = BindIndexExpression((IndexExpressionSyntax) e.TableExpression, true);

			    if (expression is BoundBadExpression)
				    return new BoundExpressionStatement(new BoundBadExpression(e.Span), e.Span);

			    var boundIndexExpression = (BoundIndexExpression) expression;

				// Only a literal key on a plain variable is recorded. Computed keys, and targets
				// such as a.b[1], leave the member map unchanged.
				if (boundIndexExpression.Identifier.Kind == BoundKind.VariableExpression &&
				    boundIndexExpression.Index.Kind == BoundKind.BoundLiteralExpression)
			    {
				    var variableExpression = (BoundVariableExpression) boundIndexExpression.Identifier;
				    var boundLiteralExpression = (BoundLiteralExpression) boundIndexExpression.Index;

				    var variable = variableExpression.Variable.VariableSymbol;

				    if (variable is TableVariableSymbol tableVariableSymbol)
				    {
					    // Writing to a literal key on a table variable records the member and its
					    // type for later reads; assigning it again records the new type.
					    tableVariableSymbol.Variables[boundLiteralExpression.Value.ToString()] =
						    new VariableSymbol(boundLiteralExpression.Value.ToString(), boundAssignment.ValueType, false);
				    }
			    }

				assignment = boundIndexExpression;
		    }
		    else
		    {
			    var fullStopIndexExpression =
				    BindFullStopIndexExpression((FullStopIndexExpressionSyntax) e.TableExpression, true);

			    if (!(fullStopIndexExpression is BoundFullStopIndexExpression boundFullStopIndexExpression))
				    return new BoundExpressionStatement(new BoundBadExpression(e.Span), e.Span);

				// As with literal keys, only a direct table variable, as in t.x = v, records the
				// member and its type.
				if (boundFullStopIndexExpression.Expression.Kind == BoundKind.VariableExpression)
			    {
				    var variableExpression =
					    (BoundVariableExpression) boundFullStopIndexExpression.Expression;

				    if (variableExpression.ValueType == BaseTypes.Type.Table)
				    {
					    var tableSymbol = (TableVariableSymbol) variableExpression.Variable.VariableSymbol;

					    tableSymbol.Variables[boundFullStopIndexExpression.Index] =
						    new VariableSymbol(boundFullStopIndexExpression.Index, boundAssignment.ValueType, false);
					}
			    }

				// The target node is kept, so the assignment can write through it.
				assignment = boundFullStopIndexExpression;
		    }

		    return new BoundTableAssigmentStatement(assignment, boundAssignment, e.Span);
	    }

	    private BoundStatement BindNumericForStatement(NumericForStatementSyntax e)
	    {
		    var name = e.Identifier.Name;

			// The loop variable lives in its own child scope and is always typed Number.
			Scope = new BoundScope(Scope);

		    var variable = new VariableSymbol(name, BaseTypes.Type.Number, true);
			Scope.DefineLocalVariable(variable);

		    // The bounds are bound after the loop variable is defined, so a bound that uses the
		    // same name refers to the loop variable.
		    var start = BindExpression(e.StartExpression);
		    var stop = BindExpression(e.StopExpression);
		    BoundExpression step = null;

		    // The step is optional and stays null when absent.
		    if (e.StepExpression != null)
			    step = BindExpression(e.StepExpression);

		    var block = BindBlockStatement((BlockStatementSyntax) e.Block);

			// Pops the loop scope, so the loop variable is not visible after the loop.
			Scope = Scope.ParentScope;

		    return new BoundNumericForStatement(variable, start, stop, step, (BoundBlockStatement) block, e.Span);
	    }

	    private BoundStatement BindGenericForStatement(GenericForStatementSyntax e)
	    {
		    Scope = new BoundScope(Scope);

		    var boundVariables = ImmutableArray.CreateBuilder<BoundVariableSymbol>();

		    // The first loop variable starts out as a string, and the second as Nil. A loop with
		    // one variable takes only the key: its value symbol is built but not defined.
		    var firstVariableToken = e.Variables[0];
		    // The key variable is defined before the enumerable is bound, so a name in the
		    // enumerable expression that matches it resolves to the key variable.
		    var firstVariableSymbol = new VariableSymbol(firstVariableToken.Name, BaseTypes.Type.String, true);
		    Scope.DefineLocalVariable(firstVariableSymbol);

		    boundVariables.Add(new BoundVariableSymbol(firstVariableSymbol, true, firstVariableToken.Span));

		    var boundEnumerable = BindExpression(e.EnumerableExpression);

		    // With a single loop variable, the value symbol reuses the key's name, but it is never
		    // defined or added below.
		    var secondVariableToken = e.Variables.Length > 1 ? e.Variables[1] : firstVariableToken;

			VariableSymbol variableSymbol;
		    // A two-part composite type, such as a table with key and value types, gives the key
		    // and value types. Any other enumerable leaves the key as String and the value as Nil.
		    if (boundEnumerable.ValueType is CompositeTypeContainer composite && composite.Types.Length == 2)
		    {
			    var keyType = composite.Types[0];
			    firstVariableSymbol.TypeContainer = keyType;

			    var valueType = composite.Types[1];
			    // A userdata value with a type name gets its definition, so members can be
			    // resolved inside the loop. Without a type name the value is Nil.
			    if (valueType == BaseTypes.Type.UserData)
			    {
				    if (valueType.UserData == null)
				    {
					    variableSymbol = new VariableSymbol(secondVariableToken.Name,
						    BaseTypes.Type.Nil, true);
                    }
				    else
					    variableSymbol = new UserDataVariableSymbol(secondVariableToken.Name, BoundTypeHandler.GetTypeDefinition(valueType.UserData), true);
				}
			    else if (valueType == BaseTypes.Type.Table)
			    {
				    // A table-typed value gets a table symbol carrying the value type, so indexing
				    // it inside the loop follows the table rules.
				    variableSymbol = new TableVariableSymbol(secondVariableToken.Name, true, valueType);
			    }
			    else
			    {
				    variableSymbol = new VariableSymbol(secondVariableToken.Name,
					    valueType, true);
			    }
		    }
		    else
		    {
			    variableSymbol = new VariableSymbol(secondVariableToken.Name,
				    BaseTypes.Type.Nil, true);
		    }

		    if (e.Variables.Length > 1)
		    {
			    Scope.DefineLocalVariable(variableSymbol);
			    boundVariables.Add(new BoundVariableSymbol(variableSymbol, true, secondVariableToken.Span));
		    }

			var block = BindBlockStatement(e.Block);

			Scope = Scope.ParentScope;

			return new BoundGenericForStatement(boundVariables.ToImmutable(), boundEnumerable, block, e.Span);
	    }

		private BoundStatement BindWhileStatement(WhileStatementSyntax e)
	    {
		    // The condition and the body share one child scope. Unlike an if condition, the
		    // condition's type is not checked.
		    Scope = new BoundScope(Scope);

		    var expression = BindExpression(e.Expression);
			var block = BindBlockStatement((BlockStatementSyntax) e.Block);

			Scope = Scope.ParentScope;

			return new BoundWhileStatement(expression, block, e.Span);
	    }

	    private BoundYieldStatement BindYieldStatement(YieldStatementSyntax yieldStatementSyntax)
	    {
		    // Only the yielded expression is bound. A yield does not change the scope's recorded
		    // return type.
		    var boundExpression = BindExpression(yieldStatementSyntax.Expression);
		    return new BoundYieldStatement(boundExpression, yieldStatementSyntax.Span);
	    }
    }
}
