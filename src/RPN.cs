/*
 * Evaluates formulas given as postfix token arrays by pushing numbers and property values onto a
 * stack and applying binary and unary operators. A token that is neither a number nor an operator
 * is looked up among bound constants first, then as prefix_name on a bound Character or Property
 * set, and otherwise in Property.worldPropertys. An assignment formula starts with its target
 * token and ends with "=", and Calculate can write the result back to that target. A comparison
 * formula ends with a comparison operator and returns a bool. Bindings persist on the instance
 * until rebound, so a prefix bound for one call still applies to later calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public class RPN {
    #region 公式

    /// <summary>
    /// 逆波兰公式
    /// </summary>
    private readonly string[] rpnStr;

    /// <summary>
    /// Set when any token is "=". Calculate then skips the first property token as the assignment
    /// target, and GetPro passes !hasEql to Character.GetProperty.
    /// </summary>
    public bool hasEql;

    private readonly Dictionary<string, Character> dicCharacter = new Dictionary<string, Character>();
    private readonly Dictionary<string, Property> dicProperty = new Dictionary<string, Property>();
    private readonly Dictionary<string, Func<float>> dicValue = new Dictionary<string, Func<float>>();
    /// <summary>
    /// Cleared at the start of each calculation, so no values carry over between calls.
    /// </summary>
    private readonly Stack<float> numStack = new Stack<float>();

    public RPN(string[] rpnStr) {
        this.rpnStr = rpnStr;
        hasEql = rpnStr.Any(s => s.Equals("="));
}

    public float Execute() {
        return Calculate(true);
    }

    public float ExecuteForecast() {
        return Calculate(false);
    }

    /// <summary>
    /// Binds s, and t only when given. A null t leaves any earlier t binding in place, because
    /// BandPrefix ignores null.
    /// </summary>
    public float Execute(Character s, Character t = null) {
        BandPrefix("s", s);
        if (t != null) {
            BandPrefix("t", t);
        }
        return Calculate(true);
    }

    public float ExecuteForecast(Character s, Character t = null) {
        BandPrefix("s", s);
        if (t != null) {
            BandPrefix("t", t);
        }
        return Calculate(false);
    }

    public bool Compare() {
        return CalculateCompare();
    }

    public bool Compare(Character s, Character t = null) {
        // Sets hasEql to true permanently, which also changes later Calculate calls and
        // GetProperty lookups on this instance.
        hasEql = true;
        BandPrefix("s", s);
        if (t != null) {
            BandPrefix("t", t);
        }
        return CalculateCompare();
    }
    #endregion

    public void BandPrefix(string prefix, Character cha) {
        // Null is ignored, so the previous binding for this prefix stays.
        if (cha == null) {
            return;
        }
        if (dicCharacter.ContainsKey(prefix)) {
            dicCharacter[prefix] = cha;
        }
        else {
            dicCharacter.Add(prefix, cha);
        }
    }

    /// <summary>
    /// 属性绑定头前缀
    /// </summary>
    public void BandPrefix(string prefix, Property pro) {
        if (pro == null) {
            return;
        }
        if (dicProperty.ContainsKey(prefix)) {
            dicProperty[prefix] = pro;
        }
        else {
            dicProperty.Add(prefix, pro);
        }
    }

    /// <summary>
    /// 绑定常量
    /// </summary>
    public void BandValue(string name, Func<float> func) {
        if (func == null) {
            return;
        }
        if (dicValue.ContainsKey(name)) {
            dicValue[name] = func;
        }
        else {
            dicValue.Add(name, func);
        }
    }

    /// <summary>
    /// 计算
    /// </summary>
    private bool CalculateCompare() {
        numStack.Clear();
        foreach (string s in rpnStr) {
            switch (JudgComp(s)) {
                case 0:
                    // The right operand is popped first, so the tokens 10 3 - give 7.
                    float num2 = numStack.Pop();
                    float num1 = numStack.Pop();
                    switch (s) {
                        case "+":
                            numStack.Push(num1 + num2);
                            break;
                        case "-":
                            numStack.Push(num1 - num2);
                            break;
                        case "*":
                        case "×":
                            numStack.Push(num1*num2);
                            break;
                        case "/":
                        case "÷":
                            numStack.Push(num1/num2);
                            break;
                        case "^":
                            // Division by zero yields infinity or NaN instead of throwing. % keeps
                            // the sign of the dividend, so -7 % 3 gives -1.
                            numStack.Push(Mathf.Pow(num1, num2));
                            break;
                        case "%":
                            numStack.Push(num1%num2);
                            break;
                    }
                    break;
                case 1:
                    // "@+" is classed as unary but matches no case, so it leaves the stack
                    // unchanged.
                    switch (s) {
                        case "@-":
                            numStack.Push(-numStack.Pop());
                            break;
                    }
                    break;
                case 2:
                    numStack.Push(GetNum(s));
                    break;
                case 3:
                    // Exactly the two sides must be on the stack when the comparison arrives. For
                    // s_hp 10 > the stack holds [hp, 10]; 10 is popped first as the right side,
                    // and the result is hp > 10. No later token is read.
                    if (numStack.Count != 2) {
                        throw new RPNException("比较逆波兰式计算有问题");
                    }
                    float compNum1 = numStack.Pop();
                    float compNum2 = numStack.Pop();
                    switch (s) {
                        case "=":
                            return compNum2 == compNum1;
                        case "!=":
                            return compNum2 != compNum1;
                        case ">":
                            return compNum2 > compNum1;
                        case "<":
                            return compNum2 < compNum1;
                        case ">=":
                            return compNum2 >= compNum1;
                        case "<=":
                            return compNum2 <= compNum1;
                    }
                    break;
                default:
                    numStack.Push(GetPro(s));
                    break;
            }
        }
        // Reached only when the tokens contain no comparison operator.
        throw new RPNException("比较逆波兰式计算有问题：没有比较符？");
    }

    private float Calculate(bool assign) {
        numStack.Clear();
        // With hasEql, the first property token is the assignment target, so it is skipped instead
        // of pushed.
        bool takeCv = true; //跳过左边被赋值的属性
        foreach (string s in rpnStr) {
            switch (Judg(s)) {
                case 0:
                    float num2 = numStack.Pop();
                    float num1 = numStack.Pop();
                    switch (s) {
                        case "+":
                            numStack.Push(num1 + num2);
                            break;
                        case "-":
                            numStack.Push(num1 - num2);
                            break;
                        case "*":
                        case "×":
                            numStack.Push(num1*num2);
                            break;
                        case "/":
                        case "÷":
                            numStack.Push(num1/num2);
                            break;
                        case "^":
                            numStack.Push(Mathf.Pow(num1, num2));
                            break;
                        case "%":
                            numStack.Push(num1%num2);
                            break;
                    }
                    break;
                case 1:
                    switch (s) {
                        case "@-":
                            numStack.Push(-numStack.Pop());
                            break;
                    }
                    break;
                case 2:
                    numStack.Push(GetNum(s));
                    break;
                case 3:
                    // Trace of s_hp s_atk 2 * = with atk 5: s_hp is skipped, 5 and 2 are pushed
                    // and * leaves 10. At "=" exactly one value is left, so it returns 10 and,
                    // when assigning, sets hp to 10.
                    if (numStack.Count != 1) {
                        throw new RPNException("逆波兰式计算有问题");
                    }
                    float returnNum = numStack.Pop();
                    if (assign) {
                        // The target is always taken from rpnStr[0], so an assignment formula must
                        // start with it.
                        SetPro(rpnStr[0], returnNum);
                    }
                    return returnNum;
                default:
                    if (hasEql && takeCv) {
                        takeCv = false;
                    }
                    else {
                        numStack.Push(GetPro(s));
                    }
                    break;
            }
        }
        // Without "=", exactly one value must remain; 2 3 + 4 leaves two and throws.
        if (numStack.Count != 1) {
            throw new RPNException("逆波兰式计算有问题");
        }
        return numStack.Pop();
    }

    /// <summary>
    /// 判断类型
    /// </summary>
    /// <param name="token"></param>
    /// <returns>0-运算符
    ///1-1元运算符
    ///2- 数字
    ///3- 赋值号
    ///4- 属性</returns>
    private int Judg(string token) {
        // Judg and JudgComp differ only in JudgComp also classing the comparison operators as 3.
        if (token == "+" || token == "-" || token == "*" || token == "/" || token == "×" || token == "÷" || token == "^" || token == "%") {
            return 0;
        }
        if (token == "@+" || token == "@-") {
            return 1;
        }
        // Matches an optional minus, digits and an optional fraction. Forms like .5, 1e5 or +3 are
        // not numbers and fall through to property lookup.
        if (Regex.IsMatch(token, @"^(-?\d+)(\.\d+)?$")) {
            return 2;
        }
        if (token == "=") {
            return 3;
        }
        return 4;
    }

    private int JudgComp(string token) {
        if (token == "+" || token == "-" || token == "*" || token == "/" || token == "×" || token == "÷" || token == "^" || token == "%") {
            return 0;
        }
        if (token == "@+" || token == "@-") {
            return 1;
        }
        if (Regex.IsMatch(token, @"^(-?\d+)(\.\d+)?$")) {
            return 2;
        }
        if (token == "=" || token == "!=" || token == ">=" || token == "<=" || token == ">" || token == "<") {
            return 3;
        }
        return 4;
    }

    private float GetNum(string token) {
        // InvariantCulture makes '.' the decimal separator whatever the device locale.
        return float.Parse(token, System.Globalization.CultureInfo.InvariantCulture);
    }

    private float GetPro(string token) {
        int sign;
        // A leading sign on a name applies to its looked-up value, so -s_atk yields minus the
        // bound attack.
        if (token[0] == '-') {
            sign = -1;
            token = token.Substring(1);
        }
        else if (token[0] == '+') {
            sign = 1;
            token = token.Substring(1);
        }
        else {
            sign = 1;
        }
        // Bound constants are checked before any prefix or world lookup.
        if (dicValue.ContainsKey(token)) {
            return dicValue[token]() * sign;
        }
        // The lazy match stops at the first underscore, so s_max_hp splits into prefix s and name
        // max_hp.
        Regex r = new Regex(@"^\w+?_");
        if (r.IsMatch(token)) {
            string head = r.Match(token).Value;
            string prefix = head.Substring(0, head.Length - 1);
            string proName = token.Substring(head.Length);
            // A Character bound to the prefix wins over a Property set bound to it. A prefix bound
            // to neither reads as 0.
            if (dicCharacter.ContainsKey(prefix) && dicCharacter[prefix] != null) {
                return dicCharacter[prefix].GetProperty(proName, !hasEql) * sign;
            }
            if (dicProperty.ContainsKey(prefix) && dicProperty[prefix] != null) {
                return dicProperty[prefix][proName] * sign;
            }
            return 0;
        }
        // A name without a prefix reads the world set, and an unknown name throws
        // ArgumentException from TrasPro.
        return Property.worldPropertys[token] * sign;
    }

    private void SetPro(string token, float value) {
        Regex r = new Regex(@"^\w+?_");
        if (r.IsMatch(token)) {
            string head = r.Match(token).Value;
            // Splits at the first underscore, so t_hp writes hp on the Character bound to t,
            // passing false to SetProperty. A prefix bound to nothing writes nothing.
            string prefix = head.Replace("_", "");
            string proName = token.Replace(head, "");
            if (dicCharacter.ContainsKey(prefix) && dicCharacter[prefix] != null) {
                dicCharacter[prefix].SetProperty(proName, value, false);
            }
            else if (dicProperty.ContainsKey(prefix) && dicProperty[prefix] != null) {
                dicProperty[prefix][proName] = value;
            }
        }
        else {
            // A target with no prefix writes the shared world property set.
            Property.worldPropertys[token] = value;
        }
    }
    
}

/// <summary>
/// Thrown by RPN when the stack doesn't hold the expected count at "=", at a comparison or at the
/// end.
/// </summary>
public class RPNException : Exception {
    public RPNException() {
    }

    public RPNException(string msg) : base(msg) {
    }
}
