using System;

namespace BELVIRIA.Shared.Models.Attributes;

/// <summary>
/// 标记此标签的类属性在使用反射需要过滤
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class ExportIgnoreAttribute:Attribute { }
