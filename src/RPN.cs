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

    public bool hasEql;

    private readonly Dictionary<string, Character> dicCharacter = new Dictionary<string, Character>();
    private readonly Dictionary<string, Property> dicProperty = new Dictionary<string, Property>();
    private readonly Dictionary<string, Func<float>> dicValue = new Dictionary<string, Func<float>>();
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
        hasEql = true;
        BandPrefix("s", s);
        if (t != null) {
            BandPrefix("t", t);
        }
        return CalculateCompare();
    }
    #endregion

    public void BandPrefix(string str, Character cha) {
        if (cha == null) {
            return;
        }
        if (dicCharacter.ContainsKey(str)) {
            dicCharacter[str] = cha;
        }
        else {
            dicCharacter.Add(str, cha);
        }
    }

    /// <summary>
    /// 属性绑定头前缀
    /// </summary>
    public void BandPrefix(string str, Property pro) {
        if (pro == null) {
            return;
        }
        if (dicProperty.ContainsKey(str)) {
            dicProperty[str] = pro;
        }
        else {
            dicProperty.Add(str, pro);
        }
    }

    /// <summary>
    /// 绑定常量
    /// </summary>
    public void BandValue(string str, Func<float> func) {
        if (func == null) {
            return;
        }
        if (dicValue.ContainsKey(str)) {
            dicValue[str] = func;
        }
        else {
            dicValue.Add(str, func);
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
        throw new RPNException("比较逆波兰式计算有问题：没有比较符？");
    }

    private float Calculate(bool assign) {
        numStack.Clear();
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
                    if (numStack.Count != 1) {
                        throw new RPNException("逆波兰式计算有问题");
                    }
                    float returnNum = numStack.Pop();
                    if (assign) {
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
        if (numStack.Count != 1) {
            throw new RPNException("逆波兰式计算有问题");
        }
        return numStack.Pop();
    }

    /// <summary>
    /// 判断类型
    /// </summary>
    /// <param name="d"></param>
    /// <returns>0-运算符
    ///1-1元运算符
    ///2- 数字
    ///3- 赋值号
    ///4- 属性</returns>
    private int Judg(string d) {
        if (d == "+" || d == "-" || d == "*" || d == "/" || d == "×" || d == "÷" || d == "^" || d == "%") {
            return 0;
        }
        if (d == "@+" || d == "@-") {
            return 1;
        }
        if (Regex.IsMatch(d, @"^(-?\d+)(\.\d+)?$")) {
            return 2;
        }
        if (d == "=") {
            return 3;
        }
        return 4;
    }

    private int JudgComp(string d) {
        if (d == "+" || d == "-" || d == "*" || d == "/" || d == "×" || d == "÷" || d == "^" || d == "%") {
            return 0;
        }
        if (d == "@+" || d == "@-") {
            return 1;
        }
        if (Regex.IsMatch(d, @"^(-?\d+)(\.\d+)?$")) {
            return 2;
        }
        if (d == "=" || d == "!=" || d == ">=" || d == "<=" || d == ">" || d == "<") {
            return 3;
        }
        return 4;
    }

    private float GetNum(string d) {
        return float.Parse(d, System.Globalization.CultureInfo.InvariantCulture);
    }

    private float GetPro(string d) {
        int sign;
        if (d[0] == '-') {
            sign = -1;
            d = d.Substring(1);
        }
        else if (d[0] == '+') {
            sign = 1;
            d = d.Substring(1);
        }
        else {
            sign = 1;
        }
        if (dicValue.ContainsKey(d)) {
            return dicValue[d]() * sign;
        }
        Regex r = new Regex(@"^\w+?_");
        if (r.IsMatch(d)) {
            string c = r.Match(d).Value;
            string s = c.Substring(0, c.Length - 1);
            string p = d.Substring(c.Length);
            if (dicCharacter.ContainsKey(s) && dicCharacter[s] != null) {
                return dicCharacter[s].GetProperty(p, !hasEql) * sign;
            }
            if (dicProperty.ContainsKey(s) && dicProperty[s] != null) {
                return dicProperty[s][p] * sign;
            }
            return 0;
        }
        return Property.worldPropertys[d] * sign;
    }

    private void SetPro(string d, float value) {
        Regex r = new Regex(@"^\w+?_");
        if (r.IsMatch(d)) {
            string c = r.Match(d).Value;
            string s = c.Replace("_", "");
            string p = d.Replace(c, "");
            if (dicCharacter.ContainsKey(s) && dicCharacter[s] != null) {
                dicCharacter[s].SetProperty(p, value, false);
            }
            else if (dicProperty.ContainsKey(s) && dicProperty[s] != null) {
                dicProperty[s][p] = value;
            }
        }
        else {
            Property.worldPropertys[d] = value;
        }
    }
    
}

public class RPNException : Exception {
    public RPNException() {
    }

    public RPNException(string msg) : base(msg) {
    }
}
