using System.Linq;
using Burst_Analyzer.Configuration;
using Burst_Analyzer.CurveFit;
using Xunit;

namespace BurstAnalyzer.Tests
{
    public class UserFuncTests
    {
        [Fact]
        public void AFitModelCompilesAndCalculatesWithItsParameters()
        {
            var model = new FitFunc { Name = "Diffusion 2D", FunctionStr = "1/N*(1/(1+x/tauDiff))" };
            model.FitParamList.Add(new FitParam { Name = "N", InitValue = 2 });
            model.FitParamList.Add(new FitParam { Name = "tauDiff", InitValue = 0.5 });

            var fit = new FitFuncWithData(model);
            Assert.False(fit.FitModel.HasError, fit.FitModel.ErrorTxt);
            for (int i = 0; i < fit.FitParamList.Count; i++)
                fit.FitModel.SetParamValue(i + 1, fit.FitParamList[i].InitValue);
            foreach (double x in new[] { 0.0, 1.5 })
            {
                fit.FitModel.SetParamValue(0, x);
                Assert.Equal(1 / 2.0 * (1 / (1 + x / 0.5)), fit.FitModel.Calc(), 12);
            }
        }

        [Fact]
        public void TheStandardAuxiliaryFunctionCalculatesTheProximityFactor()
        {
            var list = new AuxiliaryFunctionList();
            list.InitStandard();
            var def = list.Items.Single(f => f.Name == "Proximity Factor");

            var func = new UserFunc();
            func.SetFunction(def.Name, def.FunctionString, new[] { "I1", "I2" });
            Assert.False(func.HasError, func.ErrorTxt);
            Assert.Equal(0.75, func.CalcUserFunc(new object[] { 1.0, 3.0 }), 12);

            // A range read back in declaration order, minimum first, keeps both values.
            var range = new AuxiliaryFunctionDef { YminValue = 2, YmaxValue = 5 };
            Assert.Equal(2, range.YminValue);
            Assert.Equal(5, range.YmaxValue);
        }

        [Fact]
        public void FormulaKeyWordsMapToTheirMathMembers()
        {
            Assert.Equal("Math.Acos(x)*Math.Exp(-x/Math.PI)+Math.Cosh(x)", UserFuncApi.IdentifyKeyWords("acos(x)*exp(-x/PI)+cosh(x)"));
        }

        [Fact]
        public void AnUnknownParameterIsAnErrorAndAutoGenerateAddsItOnce()
        {
            var func = new UserFunc();
            func.SetFunction("f", "b+a*x", new[] { "x", "a" });
            Assert.True(func.HasError);
            Assert.Contains("CS0103", func.ErrorTxt);
            Assert.True(double.IsNaN(func.CalcUserFunc(new object[] { 1.0, 2.0 })));

            // As the fit-model editor does: check without x, then let Auto add the missing name.
            func.SetFunction("f", "b+a*x", new[] { "a" });
            func.AutoGenerateParamList();
            func.AutoGenerateParamList();
            Assert.Equal(new[] { "a", "b" }, func.GetParamNames);

            func.SetFunction("f", "x*a", new[] { "a" });
            func.AutoGenerateParamList();
            Assert.Equal(new[] { "a" }, func.GetParamNames);

            // A formula from a function library is compiled as source: only numbers, names, operators and Math members.
            func.SetFunction("f", "a*Math.Exp(-1.5e-1*x)", new[] { "x", "a" });
            Assert.False(func.HasError, func.ErrorTxt);
            func.SetFunction("f", "Convert.ToDouble(a)", new[] { "a" });
            Assert.True(func.HasError);
        }
    }
}
