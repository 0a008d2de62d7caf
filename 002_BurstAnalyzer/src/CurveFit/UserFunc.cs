/*
 * Turns a formula typed by the user into a C# method compiled at runtime and evaluates it.
 * SetFunction stores the name, formula and parameter names and compiles at once: IsPlainFormula
 * screens the tokens, PrepaireUserFunc wraps the formula in a class whose Calc method takes one
 * double per parameter, and errors land in HasError and ErrorTxt. The class is instantiated lazily
 * by Calc, CalcUserFunc or Compile, which also creates the stored value array used by
 * SetParamValue and GetParamValue. AutoGenerateParamList reads undefined-name errors of the last
 * compile and does not recompile itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Burst_Analyzer.CurveFit
{


    public class UserFunc
    {
        /// <summary>
        /// These names must match between the generated source and the reflection lookups in
        /// PrepaireCompiledFunc and the Calc methods.
        /// </summary>
        const string assemblyNamespace = "DynamicCode";
        const string className = "classUserFunc";
        const string methodName = "Calc";
        const BindingFlags baseBindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        /// <summary>
        /// Length of "{ return " that precedes the formula on its generated line, so compiler
        /// column 10 maps to formula position 1.
        /// </summary>
        const int cErrorOfsCol = 9;

        #region private variables
        private string functionName;
        private string functionString;
        private List<string> paramNames;
        private object[] paramValues;
        private string errorTxt;
        /// <summary>
        /// Starts true so both calculation methods return NaN until a formula compiles without
        /// errors.
        /// </summary>
        private bool hasError = true;
        /// <summary>
        /// Cleared by SetFunction so a newly compiled assembly gets a fresh instance and value
        /// array before use.
        /// </summary>
        private bool readyToUse = false;

        private CompilerResults compilerResults;     //compiled function
        private object classInstance;
        private Type type;
        #endregion

        public string Name
        { get { return functionName; } }

        public bool HasError
        {
            get { return hasError; }
        }

        public string ErrorTxt
        { get { return errorTxt; } }

        public string[] GetParamNames
        { get { return paramNames.ToArray(); } }

        public string GetFunction
        { get { return functionString; } }

        public UserFunc()
        {
            paramNames = new List<string>();
        }

        /// <summary>
        /// A null or empty parameter array gives a method with no parameters.
        /// </summary>
        public void SetFunction(string name, string function, string[] parameter)
        {
            readyToUse = false;
            functionName = name;
            functionString = function;
            paramNames.Clear();

            if (parameter != null && parameter.Length > 0)
                paramNames.AddRange(parameter);
            CompileUserFunc();
        }

        /// <summary>
        /// With parameters x and a and formula "a*Math.Exp(x)", this yields "public double
        /// Calc(double x, double a)" with body "{ return a*Math.Exp(x); }".
        /// </summary>
        private string PrepaireUserFunc()
        {
            StringBuilder funcSource = new StringBuilder();

            funcSource.AppendLine("using System;");
            funcSource.AppendLine("namespace " + assemblyNamespace);
            funcSource.AppendLine("{ public class " + className);
            funcSource.Append("{ public double " + methodName + "(");

            if (paramNames != null)
            {
                for (int i = 0; i < paramNames.Count; i++)
                {
                    funcSource.Append("double " + paramNames[i]);
                    if (i < paramNames.Count - 1)
                        funcSource.Append(", ");
                }
            }
            funcSource.AppendLine(")");
            funcSource.AppendLine("{ return " + functionString + "; }");
            funcSource.AppendLine("} }");

            return funcSource.ToString();
        }

        private void CompileUserFunc()
        {
            CodeDomProvider cp = CodeDomProvider.CreateProvider("C#");
            // Rejected formulas get an empty CompilerResults, so AutoGenerateParamList finds no
            // errors to read.
            if (!IsPlainFormula(cp))
            {
                compilerResults = new CompilerResults(null);
                hasError = true;
                errorTxt = "Error: only numbers, names, operators and Math members are allowed.";
                return;
            }
            string src = PrepaireUserFunc();

            CompilerParameters cpr = new System.CodeDom.Compiler.CompilerParameters();
            cpr.GenerateInMemory = true;
            cpr.GenerateExecutable = false;
            cpr.IncludeDebugInformation = true;
            // Only System.dll is referenced, so Math from the System namespace is available to the
            // formula.
            cpr.ReferencedAssemblies.Add("System.dll");

            compilerResults = cp.CompileAssemblyFromSource(cpr, src);

            if (compilerResults.Errors.Count == 0)
            {
                hasError = false;
                errorTxt = string.Empty;
            }
            else
            {
                hasError = true;
                // Only the first compiler error is reported.
                errorTxt = "Error " + compilerResults.Errors[0].ErrorNumber +
                           " at Pos " + (compilerResults.Errors[0].Column - cErrorOfsCol).ToString() + ": " +
                           compilerResults.Errors[0].ErrorText;
            }
        }

        /// <summary>
        /// The formula is compiled as source, so it may hold only numbers, names, operators and Math members.
        /// </summary>
        private bool IsPlainFormula(CodeDomProvider cp)
        {
            // Parameter names are pasted into the method signature, so each must be a valid
            // identifier.
            foreach (string p in paramNames)
                if (!cp.IsValidIdentifier(p)) return false;
            // Tokens are numbers like 1.5e-3 or .5, identifiers with an optional "Math." prefix,
            // and operator or whitespace characters; any other character falls into group 5 and
            // rejects the formula. A lone dot also lands there, so member access other than Math.
            // fails, and C# keywords fail the identifier check.
            foreach (Match m in Regex.Matches(functionString ?? string.Empty, @"(\d*\.\d+|\d+)([eE][+-]?\d+)?|(Math\.)?([A-Za-z_]\w*)|[\s+\-*/%()<>=!?:,&|^~]|(.)"))
                if (m.Groups[5].Success || (m.Groups[4].Success && !cp.IsValidIdentifier(m.Groups[4].Value))) return false;
            return true;
        }

        /// <summary>
        /// Creates a ParamNames list out of a user function string. In some cases this doesn't work so it can't replace 
        /// full supporting in GUI by the user. But it's still a nice feature.
        /// </summary>
        public void AutoGenerateParamList()
        {
            // Needs a prior SetFunction call, since compilerResults is null before the first
            // compile.
            for (int i = 0; i < (compilerResults.Errors.Count); i++)
            {
                if (compilerResults.Errors[i].ErrorNumber == "CS0103")
                {
                    // From error text such as "The name 'b' does not exist" the match is "'b'",
                    // and Substring strips the quotes to "b".
                    Match m = Regex.Match(compilerResults.Errors[i].ErrorText, @"['`]\w{0,}'");
                    string pName = m.Value.Substring(1, m.Value.Length - 2);

                    //if param-name is not already in list and isnt't "x"
                    bool isInList = true;
                    if (pName == "x")
                        isInList = false;
                    foreach (string item in paramNames)
                    {
                        if (item == pName)
                            isInList = false;
                    }

                    if (isInList)
                        paramNames.Add(pName);
                }
            }
        }


        /// <summary>
        /// Prepaires the compiled user function to be useable.
        /// </summary>
        private void PrepaireCompiledFunc()
        {
            try
            {
                type = compilerResults.CompiledAssembly.GetType(assemblyNamespace + "." + className, true);
                // Creates the instance through the generated class's default constructor; any
                // failure while loading or creating surfaces as InvalidOperationException.
                classInstance = type.InvokeMember(className, baseBindingFlags | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.CreateInstance, null, null, null);
                // One slot per parameter, filled through SetParamValue before Calc is called.
                paramValues = new object[paramNames.Count];
                readyToUse = true;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Function could not be compiled.", ex);
            }
        }

        /// <summary>
        /// Calculates with given parameters.
        /// </summary>
        /// <param name="parameter">Parameters</param>
        /// <returns>Result</returns>
        public double CalcUserFunc(object[] parameter)
        {
            if (hasError) return double.NaN;

            if (!readyToUse)
                PrepaireCompiledFunc();

            if (readyToUse)     //check if it's ready to use
            {
                // The array must hold one boxed double per parameter, in declared order.
                return (double)type.InvokeMember(methodName, System.Reflection.BindingFlags.InvokeMethod | baseBindingFlags, null, classInstance, parameter);
            }
            else
                return double.NaN;
        }

        /// <summary>
        /// Instantiates eagerly so the value array exists; until then SetParamValue does nothing
        /// and GetParamValue returns NaN.
        /// </summary>
        public void Compile()
        {
            PrepaireCompiledFunc();
        }

        /// <summary>
        /// Calculates with stored parameters.
        /// </summary>
        /// <returns>Result</returns>
        public double Calc()
        {
            if (hasError) return double.NaN;

                if (!readyToUse)
                    PrepaireCompiledFunc();

                // Uses the values stored by SetParamValue instead of a caller-supplied array.
                return (double)type.InvokeMember(methodName, System.Reflection.BindingFlags.InvokeMethod | baseBindingFlags, null, classInstance, paramValues);

        }

        public void SetParamValue(int index, double value)
        {
            if (paramValues == null) return;

            // Indices outside the parameter range are ignored.
            if (index >= 0 & index < paramValues.Length)
                paramValues[index] = value;
        }
        public double GetParamValue(int index)
        {
            if (paramValues == null) return double.NaN;

            if (index >= 0 & index < paramValues.Length)
                return (double)(paramValues[index]);
            // NaN marks an out-of-range index.
            return double.NaN;
        }
    }
}
