/*
 * Maps short trigger keys such as "for" or "ctor" to C# code snippets. A fixed list of CodeSnippet
 * entries is indexed once into a dictionary keyed by each entry's trigger. Each entry is built
 * from a key, a description, a body template and an optional list of Literal placeholders. Get
 * looks a key up in that dictionary. When nothing matches, Get builds a fallback snippet whose
 * body is the key itself, so a non-null key never yields null. All state is static, and after
 * static initialization the class only reads its two collections.
 */
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Infrastructure.CompletionProvider.Snippets;

/// <summary>
/// Internal and static, so it is reachable only inside its assembly and holds no per-instance
/// state. Both static fields are filled by the type initializer before Get first runs, so every
/// call sees the complete list and the matching dictionary.
/// </summary>
internal static class SnippetDictionary
{
    /// <summary>
    /// Each entry passes, in order, the trigger key, a human-readable description, the body
    /// template, and the Literal list or null (null for "cw", "try" and others). Bodies use snippet
    /// placeholder syntax: ${1:ClassName} is tab stop 1 with default text ClassName. A repeated
    /// number such as ${1:i} in "for" marks linked occurrences of one stop. $0 is the final cursor
    /// position, and $TM_SELECTED_TEXT stands for the editor's selected text. Line breaks inside
    /// bodies are written as \r\n. Keys must stay unique because the dictionary below is built from
    /// this list.
    /// </summary>
    private static readonly List<CodeSnippet> snippets =
    [
        new("~", "Code snippet for destructor", "~${1:ClassName}()\r\n{\r\n    $0\r\n}", [new Literal { Id = "classname", Tooltip = "Class name", Default = "ClassNamePlaceholder" }]),
        new("attribute", "Code snippet for attribute using recommended pattern", "[AttributeUsage(AttributeTargets.$target$, Inherited = $inherited$, AllowMultiple = $allowmultiple$)]\r\nsealed class ${1:Name}Attribute : Attribute\r\n{\r\n    // See the attribute guidelines at \r\n    //  http://go.microsoft.com/fwlink/?LinkId=85236\r\n    readonly string positionalString;\r\n    \r\n   // This is a positional argument\r\n   public ${1:Name}Attribute (string positionalString) \r\n   { \r\n        this.positionalString = positionalString;\r\n        \r\n       // TODO: Implement code here\r\n       $0 throw new NotImplementedException();\r\n   }\r\n   \r\n    public string PositionalString\r\n    {\r\n        get { return positionalString; }\r\n    }\r\n   \r\n   // This is a named argument\r\n   public int NamedInt { get; set; } \r\n}", [new Literal { Id = "name", Tooltip = "The name of the attribute", Default = "My" }, new Literal { Id = "target", Tooltip = "", Default = "All" }, new Literal { Id = "inherited", Tooltip = "", Default = "false" }, new Literal { Id = "allowmultiple", Tooltip = "", Default = "true" }]),
        new("checked", "Code snippet for checked block", "checked\r\n{\r\n    $TM_SELECTED_TEXT $0\r\n}", null),
        new("class", "Code snippet for class", "class ${1:ClassName}\r\n{\r\n    $TM_SELECTED_TEXT $0\r\n}", [new Literal { Id = "name", Tooltip = "Class name", Default = "MyClass" }]),
        new("ctor", "Code snippet for constructor", "public ${1:ClassName} ()\r\n{\r\n    $0\r\n}", [new Literal { Id = "classname", Tooltip = "Class name", Default = "ClassNamePlaceholder" }]),
        new("cw", "Code snippet for Console.WriteLine", "Console.WriteLine($0);", null),
        new("do", "Code snippet for do...while loop", "do\r\n{\r\n        $TM_SELECTED_TEXT $0\r\n} while (${1:expression});", [new Literal { Id = "expression", Tooltip = "Expression to evaluate", Default = "true" }]),
        new("else", "Code snippet for else statement", "else\r\n{\r\n        $TM_SELECTED_TEXT $0\r\n}", null),
        new("enum", "Code snippet for enum", "enum ${1:Name}\r\n{\r\n        $TM_SELECTED_TEXT $0\r\n}", [new Literal { Id = "name", Tooltip = "Enum name", Default = "MyEnum" }]),
        new("equals", "Code snippet for implementing Equals() according to guidelines", "// override object.Equals\r\n    public override bool Equals (object obj)\r\n    {\r\n        //       \r\n        // See the full list of guidelines at\r\n        //   http://go.microsoft.com/fwlink/?LinkID=85237  \r\n        // and also the guidance for operator== at\r\n        //   http://go.microsoft.com/fwlink/?LinkId=85238\r\n        //\r\n\r\n        if (obj == null || GetType() != obj.GetType()) \r\n        {\r\n            return false;\r\n        }\r\n        \r\n        // TODO: write your implementation of Equals() here\r\n        throw new NotImplementedException();\r\n        return base.Equals (obj);$0 \r\n    }\r\n    \r\n    // override object.GetHashCode\r\n    public override int GetHashCode()\r\n    {\r\n        // TODO: write your implementation of GetHashCode() here\r\n        throw new NotImplementedException();\r\n        return base.GetHashCode();\r\n    }", null),
        new("exception", "Code snippet for exception", "[Serializable]\r\npublic class ${1:New}$Exception : Exception\r\n{\r\n  public ${1:New}Exception() { }\r\n  public ${1:New}Exception( string message ) : base( message ) { }\r\n  public ${1:New}Exception( string message, Exception inner ) : base( message, inner ) { }\r\n  protected ${1:New}Exception( \r\n    System.Runtime.Serialization.SerializationInfo info, \r\n    System.Runtime.Serialization.StreamingContext context ) : base( info, context ) { }\r\n}", [new Literal { Id = "New", Tooltip = "Name of your exception", Default = "My" }]),
        new("for", "Code snippet for 'for' loop", "for (int ${1:i} = 0; ${1:i} < ${2:max}; ${1:i}++)\r\n{\r\n$TM_SELECTED_TEXT $0\r\n}", [new Literal { Id = "index", Tooltip = "Index", Default = "i" }, new Literal { Id = "max", Tooltip = "Max length", Default = "length" }]),
        new("foreach", "Code snippet for foreach statement", "foreach (${1:type} ${2:identifier} in ${3:collection})\r\n{\r\n    $TM_SELECTED_TEXT $0\r\n}", [new Literal { Id = "type", Tooltip = "Type of object in the collection to iterate through", Default = "var" }, new Literal { Id = "identifier", Tooltip = "Identifier that represents the element in the collection", Default = "item" }, new Literal { Id = "collection", Tooltip = "Name of collection or array to iterate through", Default = "collection" }]),
        new("forr", "Code snippet for reverse 'for' loop", "for (int ${1:i} = ${2:max} - 1; ${1:i} >= 0 ; ${1:i}--)\r\n{\r\n$TM_SELECTED_TEXT $0\r\n}", [new Literal { Id = "index", Tooltip = "Index", Default = "i" }, new Literal { Id = "max", Tooltip = "Max length", Default = "length" }]),
        new("if", "Code snippet for if statement", "if (${1:expression})\r\n{\r\n    $TM_SELECTED_TEXT $0\r\n}", [new Literal { Id = "expression", Tooltip = "Expression to evaluate", Default = "true" }]),
        new("indexer", "Code snippet for indexer", "${1:public} ${2:object} this[${3:int} index]\r\n{\r\n    get {$0 /* return the specified index here */ }\r\n    set { /* set the specified index to value here */ }\r\n}", [new Literal { Id = "access", Tooltip = "Access modifier", Default = "public" }, new Literal { Id = "type", Tooltip = "Type to return from indexer", Default = "object" }, new Literal { Id = "indextype", Tooltip = "Type used to specify index", Default = "int" }]),
        new("interface", "Code snippet for interface", "interface I${1:Name}\r\n{\r\n    $TM_SELECTED_TEXT $0\r\n}", [new Literal { Id = "name", Tooltip = "Interface name", Default = "Interface" }]),
        new("invoke", "Code snippet for safely invoking an event", "${1:EventHandler} temp = ${2:MyEvent};\r\nif (temp != null)\r\n{\r\ntemp($0);\r\n}", [new Literal { Id = "event", Tooltip = "Event method to invoke", Default = "MyEvent" }, new Literal { Id = "DelegateType", Tooltip = "Delegate type", Default = "EventHandler" }]),
        new("iterator", "Code snippet for a simple iterator", "public System.Collections.Generic.IEnumerator<${1:ElementeType}> GetEnumerator()\r\n{\r\n   $0 throw new NotImplementedException();\r\n    yield return default(${1:ElementeType});\r\n}", [new Literal { Id = "type", Tooltip = "Type to return from the iterator", Default = "ElementType" }]),
        new("iterindex", "Code snippet for 'named' iterator/indexer pair using a nested class", "public ${1:MyView}Iterator ${1:MyView}\r\n        {\r\n            get\r\n            {\r\n                return new ${1:MyView}Iterator(this);\r\n            }\r\n        }\r\n\r\n        public class ${1:MyView}Iterator\r\n        {\r\n            readonly ${3:MyOuterClass} outer;\r\n\r\n            internal ${1:MyView}Iterator(${3:MyOuterClass} outer)\r\n            {\r\n                this.outer = outer;\r\n            }\r\n\r\n            // TODO: provide an appropriate implementation here\r\n            public int Length { get { return 1; } }\r\n\r\n            public ${2:ElementType} this[int index]\r\n            {\r\n                get\r\n                {\r\n                    //\r\n                    // TODO: implement indexer here\r\n                    //\r\n                    // you have full access to ${3:MyOuterClass} privates\r\n                    //\r\n                   $0 throw new NotImplementedException();\r\n                    return default(${2:ElementType});\r\n                }\r\n            }\r\n\r\n            public System.Collections.Generic.IEnumerator<${2:ElementType}> GetEnumerator()\r\n            {\r\n                for (int i = 0; i < this.Length; i++)\r\n                { \r\n                    yield return this[i];\r\n                }\r\n            }\r\n        }", [new Literal { Id = "type", Tooltip = "Type to return from iterator/indexer", Default = "ElementType" }, new Literal { Id = "name", Tooltip = "Name of the iterator/indexer pair", Default = "MyView" }, new Literal { Id = "outer", Tooltip = "", Default = "MyOuterClass" }]),
        new("lock", "Code snippet for lock statement", "lock (${1:expression})\r\n{\r\n    $TM_SELECTED_TEXT $0\r\n}", [new Literal { Id = "expression", Tooltip = "Expression to evaluate", Default = "this" }]),
        new("mbox", "Code snippet for MessageBox.Show", "System.Windows.Forms.MessageBox.Show($string$);$0", [new Literal { Id = "string", Tooltip = "String to display", Default = "\"Test\"" }]),
        new("namespace", "Code snippet for namespace", "namespace ${1:MyNamespace}\r\n{\r\n    $TM_SELECTED_TEXT $0\r\n}", [new Literal { Id = "name", Tooltip = "Namespace name", Default = "MyNamespace" }]),
        new("#if", "Code snippet for #if", "#if ${1:expression}\r\n    $TM_SELECTED_TEXT $0\r\n#endif", [new Literal { Id = "expression", Tooltip = "Preprocessor expression to evaluate", Default = "true" }]),
        new("#region", "Code snippet for #region", "#region ${1:name}\r\n    $TM_SELECTED_TEXT $0\r\n#endregion", [new Literal { Id = "name", Tooltip = "Region name", Default = "MyRegion" }]),
        new("prop", "Code snippet for an automatically implemented property\nLanguage Version: C# 3.0 or higher", "public ${1:int} ${2:MyProperty} { get; set; }$0", [new Literal { Id = "type", Tooltip = "Property type", Default = "int" }, new Literal { Id = "property", Tooltip = "Property name", Default = "MyProperty" }]),
        new("propfull", "Code snippet for property and backing field", "private ${1:int} ${3:myProperty};\r\n\r\npublic ${1:int} ${2:MyProperty}\r\n{\r\n    get { return ${3:myProperty};}\r\n    set { ${3:myProperty} = value;}\r\n}\r\n$0", [new Literal { Id = "type", Tooltip = "Property type", Default = "int" }, new Literal { Id = "property", Tooltip = "Property name", Default = "MyProperty" }, new Literal { Id = "field", Tooltip = "The variable backing this property", Default = "myVar" }]),
        new("propg", "Code snippet for an automatically implemented property with a 'get' accessor and a private 'set' accessor\nLanguage Version: C# 3.0 or higher", "public ${1:int} ${2:MyProperty} { get; private set; }$0", [new Literal { Id = "type", Tooltip = "Property type", Default = "int" }, new Literal { Id = "property", Tooltip = "Property name", Default = "MyProperty" }]),
        new("sim", "Code snippet for int Main()", "static int Main(string[] args)\r\n{\r\n    $0\r\n    return 0;\r\n}", null),
        new("struct", "Code snippet for struct", "struct ${1:MyStruct}\r\n{\r\n    $TM_SELECTED_TEXT $0\r\n}", [new Literal { Id = "name", Tooltip = "Struct name", Default = "MyStruct" }]),
        new("svm", "Code snippet for 'void Main' method", "static void Main(string[] args)\r\n{\r\n    $0\r\n}", null),
        new("switch", "Code snippet for switch statement", "switch (${1:expression})\r\n{\r\n    ${2:default:}\r\n}$0", [new Literal { Id = "expression", Tooltip = "Expression to switch on", Default = "switch_on" }, new Literal { Id = "cases", Tooltip = "", Default = "default:" }]),
        new("try", "Code snippet for try catch", "try \r\n{\r\n    $TM_SELECTED_TEXT\r\n}\r\ncatch (Exception)\r\n{\r\n    $0\r\n    throw;\r\n}", null),
        new("tryf", "Code snippet for try finally", "try \r\n    {\r\n        $TM_SELECTED_TEXT\r\n    }\r\n    finally\r\n    {\r\n        $0\r\n    }", null),
        new("unchecked", "Code snippet for unchecked block", "unchecked\r\n{\r\n    $TM_SELECTED_TEXT $0\r\n}", null),
        new("unsafe", "Code snippet for unsafe statement", "unsafe\r\n{\r\n    $TM_SELECTED_TEXT $0\r\n}", null),
        new("using", "Code snippet for using statement", "using (${1:resource})\r\n{\r\n    $TM_SELECTED_TEXT $0\r\n}", [new Literal { Id = "resource", Tooltip = "Resource to use", Default = "resource" }]),
        new("while", "Code snippet for while loop", "while (${1:expression})\r\n{\r\n        $TM_SELECTED_TEXT $0\r\n}", [new Literal { Id = "expression", Tooltip = "Expression to evaluate", Default = "true" }])
    ];

    /// <summary>
    /// Static field initializers run in textual order, so this line must stay below snippets. If it
    /// were moved above, ToDictionary would receive a null source and throw. ToDictionary also
    /// throws on a duplicate key. Because that would happen during type initialization, the first
    /// access to the class would fail with a TypeInitializationException, and every later access
    /// would fail the same way. Lookups use the default string comparer, which is ordinal and
    /// case-sensitive, so "For" or "CTOR" find no entry and fall through to the fallback in Get.
    /// </summary>
    private static readonly Dictionary<string, CodeSnippet> snippetsByKey = snippets.ToDictionary(s => s.Key);

    /// <summary>
    /// Returns a snippet found by given key.
    /// </summary>
    /// <param name="key">The key.</param>
    public static CodeSnippet Get(string key)
    {
        // A single hashed TryGetValue lookup both tests for the key and fetches the snippet,
        // avoiding a ContainsKey check followed by a second search through the indexer. A null key
        // makes TryGetValue throw ArgumentNullException, so callers must pass a non-null key. An
        // empty string is an ordinary key with no entry and takes the fallback path below.
        if (!snippetsByKey.TryGetValue(key, out CodeSnippet value))
        {
            // An unknown key yields a new snippet whose key and body are both the requested text,
            // with an empty description and no literals. For example, Get("foo") returns a snippet
            // with body "foo" and no placeholders, so the body holds nothing but the typed text. A
            // fresh instance is created on every miss and is not added to snippetsByKey. Repeated
            // misses therefore never grow the dictionary, and two calls with the same unknown key
            // return two distinct objects.
            return new CodeSnippet(key, "", key, null);
        }

        // A known key returns the shared instance created in the list, so every call with that key
        // gets the same object. For example, Get("cw") returns the entry whose body is
        // Console.WriteLine($0); with the final cursor stop between the parentheses.
        return value;
    }
}
