/*
 * Stand-in, not MonoGame's effect compiler: a content processor for the games' .fx files. It hands
 * on to MonoGame's EffectProcessor first; where that fails (it needs the Windows D3D compiler, which
 * Linux machines without Wine lack), it builds a plain OpenGL (MGFX) effect instead: every top-level
 * parameter of the .fx with its class, type, array size and default value, its techniques by name
 * with one pass each, and one plain shader pair. The vertex shader multiplies the position by World,
 * View and Projection where the .fx declares them; the pixel shader writes the first declared 2D
 * texture at the vertex's texture coordinate, else one flat colour, to every colour target that the
 * .fx's pixel shader writes. The HLSL is not translated: the picture is a placeholder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;

[ContentProcessor(DisplayName = "Effect - Stand-in")]
public class StandInEffectProcessor : EffectProcessor
{
    class Parameter
    {
        public string Name;
        public byte Class, ParameterType, Rows, Columns;
        public int Elements;
        public float[] Values;
    }

    public override CompiledEffectContent Process(EffectContent input, ContentProcessorContext context)
    {
        TextWriter output = Console.Out, error = Console.Error;
        string failure;
        try
        {
            // MonoGame's attempt prints its failure; keep it out of the build's output.
            Console.SetOut(TextWriter.Null);
            // Silencing the console differs from MonoGame's EffectProcessor, whose compiler
            // messages would otherwise appear in the build output.
            Console.SetError(TextWriter.Null);
            return base.Process(input, context);
        }
        catch (Exception e)
        {
            failure = e.Message.Trim();
        }
        finally
        {
            Console.SetOut(output);
            Console.SetError(error);
        }
        context.Logger.LogMessage("{0}: MonoGame's EffectProcessor failed ({1}); built as a plain stand-in effect",
            input.Identity.SourceFilename, failure);
        // Unlike MonoGame's EffectProcessor, which fails the build when it cannot compile, this
        // stub still returns an effect whose shaders ignore the .fx's HLSL.
        return new CompiledEffectContent(Build(input.EffectCode));
    }

    static byte[] Build(string code)
    {
        code = Regex.Replace(code, @"//[^\n]*|/\*.*?\*/|^\s*#[^\n]*", "", RegexOptions.Singleline | RegexOptions.Multiline);
        var parameters = new List<Parameter>();
        var techniques = new List<(string Name, string Pass, string PixelShader)>();
        foreach (string statement in TopLevelStatements(code))
        {
            Match technique = Regex.Match(statement, @"^technique\d*\s+(\w+)[^{]*\{\s*pass\s+(\w+)");
            if (technique.Success)
            {
                Match ps = Regex.Match(statement, @"PixelShader\s*=\s*compile\s+\w+\s+(\w+)");
                techniques.Add((technique.Groups[1].Value, technique.Groups[2].Value, ps.Groups[1].Value));
                continue;
            }
            Parameter parameter = ParseParameter(statement);
            if (parameter != null)
                parameters.Add(parameter);
        }
        // A .fx with no technique still fails here, as it would with MonoGame's compiler.
        if (techniques.Count == 0)
            throw new InvalidContentException("The effect declares no technique.");

        int targets = ColourTargets(code, techniques[0].PixelShader);
        var matrices = new[] { "World", "View", "Projection" }
            .Select(name => parameters.FindIndex(p => p.Name == name && p.Class == 2 && p.Elements == 0))
            .Where(index => index >= 0).ToList();
        // Only this first texture parameter is ever sampled. Textures set on other parameters,
        // such as cube maps, have no effect on the picture, unlike a real compiled effect.
        int texture = parameters.FindIndex(p => p.ParameterType == 5 || p.ParameterType == 7);

        var body = new MemoryStream();
        var writer = new BinaryWriter(body);
        // Constant buffers: the matrices that the vertex shader uses, four registers each.
        writer.Write(matrices.Count > 0 ? 1 : 0);
        if (matrices.Count > 0)
        {
            writer.Write("vs_uniforms_vec4");
            writer.Write((short)(matrices.Count * 64));
            writer.Write(matrices.Count);
            for (int i = 0; i < matrices.Count; i++)
            {
                writer.Write(matrices[i]);
                writer.Write((ushort)(i * 64));
            }
        }
        writer.Write(2);
        WriteShader(writer, true, VertexShader(matrices.Count), null, matrices.Count > 0);
        WriteShader(writer, false, PixelShader(texture >= 0, targets), texture >= 0 ? (byte?)texture : null, false);
        WriteParameters(writer, parameters);
        writer.Write(techniques.Count);
        foreach (var t in techniques)
        {
            writer.Write(t.Name);
            writer.Write(0);
            writer.Write(1);
            writer.Write(t.Pass);
            writer.Write(0);
            writer.Write(0);
            writer.Write(1);
            writer.Write(false);
            writer.Write(false);
            writer.Write(false);
        }
        writer.Write(Encoding.ASCII.GetBytes("MGFX"));
        writer.Flush();

        byte[] effect = body.ToArray();
        int key = 17;
        foreach (byte b in effect)
            key = unchecked(key * 31 + b);
        var result = new MemoryStream();
        var header = new BinaryWriter(result);
        header.Write(Encoding.ASCII.GetBytes("MGFX"));
        header.Write((byte)10);
        header.Write((byte)0);
        header.Write(key);
        header.Write(effect);
        return result.ToArray();
    }

    /// <summary>
    /// Splits the code outside any braces into statements: declarations end at ';', functions and
    /// techniques at their closing brace.
    /// </summary>
    static IEnumerable<string> TopLevelStatements(string code)
    {
        int depth = 0, start = 0;
        for (int i = 0; i < code.Length; i++)
        {
            char c = code[i];
            if (c == '{')
                depth++;
            else if (c == '}')
                depth--;
            if (depth != 0)
                continue;
            string statement = code.Substring(start, i - start + 1).Trim();
            bool block = c == '}' && (statement.StartsWith("technique") || statement.Split('{')[0].Contains('('));
            if (c == ';' || block)
            {
                yield return statement.TrimEnd(';').Trim();
                start = i + 1;
            }
        }
    }

    static Parameter ParseParameter(string statement)
    {
        Match m = Regex.Match(statement,
            @"^(?:(?:uniform|extern|shared|const)\s+)*(\w+)\s+(\w+)\s*(?:\[\s*(\d+)\s*\])?\s*(?::\s*\w+\s*)?(?:<[^>]*>\s*)?(?:=\s*([\s\S]*))?$");
        if (!m.Success)
            return null;
        string lower = m.Groups[1].Value.ToLowerInvariant();
        var p = new Parameter { Name = m.Groups[2].Value, Rows = 1, Columns = 1 };
        if (m.Groups[3].Success)
            p.Elements = int.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);
        Match numeric = Regex.Match(lower, @"^(float|half|double|int|bool)([1-4])?(?:x([1-4]))?$");
        if (numeric.Success)
        {
            string scalar = numeric.Groups[1].Value;
            p.ParameterType = (byte)(scalar == "bool" ? 1 : scalar == "int" ? 2 : 3);
            if (numeric.Groups[3].Success)
            {
                p.Class = 2;
                p.Rows = byte.Parse(numeric.Groups[2].Value);
                p.Columns = byte.Parse(numeric.Groups[3].Value);
            }
            else if (numeric.Groups[2].Success)
            {
                p.Class = 1;
                p.Columns = byte.Parse(numeric.Groups[2].Value);
            }
            p.Values = new float[p.Rows * p.Columns];
            if (m.Groups[4].Success && p.Elements == 0)
            {
                string value = Regex.Replace(m.Groups[4].Value.ToLowerInvariant(), @"\btrue\b", "1");
                var numbers = Regex.Matches(Regex.Replace(value, @"^\s*\w+\s*\(", "("), @"[-+]?(\d+\.?\d*|\.\d+)(e[-+]?\d+)?");
                for (int i = 0; i < p.Values.Length && i < numbers.Count; i++)
                    p.Values[i] = float.Parse(numbers[i].Value, CultureInfo.InvariantCulture);
            }
            return p;
        }
        p.Class = 3;
        p.Rows = p.Columns = 0;
        switch (lower)
        {
            case "texture": p.ParameterType = 5; return p;
            case "texture2d": p.ParameterType = 7; return p;
            case "texturecube": p.ParameterType = 9; return p;
            default: return null;
        }
    }

    static void WriteParameters(BinaryWriter writer, IList<Parameter> parameters)
    {
        writer.Write(parameters.Count);
        foreach (Parameter p in parameters)
        {
            writer.Write(p.Class);
            writer.Write(p.ParameterType);
            writer.Write(p.Name);
            writer.Write("");
            writer.Write(0);
            writer.Write(p.Rows);
            writer.Write(p.Columns);
            var elements = Enumerable.Range(0, p.Elements).Select(i => new Parameter
            {
                Name = "", Class = p.Class, ParameterType = p.ParameterType, Rows = p.Rows, Columns = p.Columns,
                Values = p.Values == null ? null : new float[p.Values.Length]
            }).ToList();
            WriteParameters(writer, elements);
            writer.Write(0);
            if (elements.Count == 0 && p.Values != null)
                foreach (float value in p.Values)
                    writer.Write(value);
        }
    }

    /// <summary>
    /// How many colour targets the pixel shader writes: one more than the highest COLORn semantic
    /// on its return value or on the members of the structure that it returns.
    /// </summary>
    static int ColourTargets(string code, string pixelShader)
    {
        Match function = Regex.Match(code, @"(\w+)\s+" + Regex.Escape(pixelShader) + @"\s*\([^)]*\)\s*(?::\s*(\w+))?\s*\{");
        string semantics = function.Groups[2].Value;
        if (!function.Groups[2].Success)
            semantics = Regex.Match(code, @"struct\s+" + Regex.Escape(function.Groups[1].Value) + @"\s*\{([^}]*)\}").Groups[1].Value;
        return Regex.Matches(semantics, @"COLOR(\d*)", RegexOptions.IgnoreCase)
            .Select(c => c.Groups[1].Value == "" ? 1 : int.Parse(c.Groups[1].Value) + 1).DefaultIfEmpty(1).Max();
    }

    static string VertexShader(int matrices)
    {
        var glsl = new StringBuilder();
        if (matrices > 0)
            glsl.AppendLine($"uniform vec4 vs_uniforms_vec4[{matrices * 4}];");
        glsl.AppendLine("uniform vec4 posFixup;\nattribute vec4 vs_v0;\nattribute vec4 vs_v1;\nvarying vec4 vTexCoord0;");
        glsl.AppendLine("void main()\n{\n\tvec4 p = vs_v0;");
        for (int m = 0; m < matrices; m++)
        {
            string c = "vs_uniforms_vec4[" + m * 4;
            glsl.AppendLine($"\tp = vec4(dot(p, {c}]), dot(p, {c} + 1]), dot(p, {c} + 2]), dot(p, {c} + 3]));");
        }
        glsl.AppendLine("\tgl_Position = p;\n\tvTexCoord0 = vs_v1;");
        glsl.AppendLine("\tgl_Position.y = gl_Position.y * posFixup.y;\n\tgl_Position.xy += posFixup.zw * gl_Position.ww;");
        glsl.AppendLine("\tgl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n}");
        return glsl.ToString();
    }

    static string PixelShader(bool textured, int targets)
    {
        var glsl = new StringBuilder();
        if (textured)
            glsl.AppendLine("uniform sampler2D ps_s0;");
        glsl.AppendLine("varying vec4 vTexCoord0;\nvoid main()\n{");
        // Without a 2D texture every pixel is the same grey, whatever the .fx computes.
        glsl.AppendLine(textured ? "\tvec4 c = texture2D(ps_s0, vTexCoord0.xy);" : "\tvec4 c = vec4(0.5, 0.5, 0.5, 1.0);");
        for (int i = 0; i < targets; i++)
            glsl.AppendLine($"\tgl_FragData[{i}] = c;");
        glsl.AppendLine("}");
        return glsl.ToString();
    }

    static void WriteShader(BinaryWriter writer, bool isVertex, string glsl, byte? texture, bool usesConstants)
    {
        writer.Write(isVertex);
        byte[] text = Encoding.ASCII.GetBytes(glsl);
        writer.Write(text.Length);
        writer.Write(text);
        writer.Write((byte)(texture.HasValue ? 1 : 0));
        if (texture.HasValue)
        {
            writer.Write((byte)0);
            writer.Write((byte)0);
            writer.Write((byte)0);
            writer.Write(false);
            writer.Write("ps_s0");
            writer.Write(texture.Value);
        }
        writer.Write((byte)(usesConstants ? 1 : 0));
        if (usesConstants)
            writer.Write((byte)0);
        if (!isVertex)
        {
            writer.Write((byte)0);
            return;
        }
        writer.Write((byte)2);
        foreach (var (name, usage, location) in new[] { ("vs_v0", 0, 0), ("vs_v1", 2, 1) })
        {
            writer.Write(name);
            writer.Write((byte)usage);
            writer.Write((byte)0);
            writer.Write((short)location);
        }
    }
}
