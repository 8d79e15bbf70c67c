// Bump-map refraction: the captured scene read at the pixel's screen position, moved by the bump
// map times RefractionScale.
float4x4 World;
float4x4 View;
float4x4 Projection;
float RefractionScale = 0.1f;

texture SceneTexture;
sampler SceneSampler = sampler_state
{
    Texture = <SceneTexture>;
    MinFilter = Linear;
    MagFilter = Linear;
    AddressU = Clamp;
    AddressV = Clamp;
};

texture DisplacementMap;
sampler DisplacementSampler = sampler_state
{
    Texture = <DisplacementMap>;
    MinFilter = Linear;
    MagFilter = Linear;
    AddressU = Wrap;
    AddressV = Wrap;
};

struct VertexShaderInput
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
};

struct VertexShaderOutput
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
    float4 ScreenPosition : TEXCOORD1;
};

VertexShaderOutput VertexShaderFunction(VertexShaderInput input)
{
    VertexShaderOutput output;
    output.Position = mul(mul(mul(input.Position, World), View), Projection);
    output.ScreenPosition = output.Position;
    output.TexCoord = input.TexCoord;
    return output;
}

float4 PixelShaderFunction(VertexShaderOutput input) : COLOR0
{
    float2 screen = input.ScreenPosition.xy / input.ScreenPosition.w * float2(0.5f, -0.5f) + 0.5f;
    float2 displacement = tex2D(DisplacementSampler, input.TexCoord).xy * 2 - 1;
    return tex2D(SceneSampler, screen + displacement * RefractionScale);
}

technique BasicRefraction
{
    pass Pass1
    {
        VertexShader = compile vs_2_0 VertexShaderFunction();
        PixelShader = compile ps_2_0 PixelShaderFunction();
    }
}
