// Masked refraction: as BasicRefractionTechnique, but the scene is distorted only where the alpha
// mask is set, so objects in front of the ball are not pulled into it.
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

texture AlphaMask;
sampler AlphaMaskSampler = sampler_state
{
    Texture = <AlphaMask>;
    MinFilter = Point;
    MagFilter = Point;
    AddressU = Clamp;
    AddressV = Clamp;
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
    float2 refracted = screen + displacement * RefractionScale;
    float mask = tex2D(AlphaMaskSampler, refracted).a;
    return tex2D(SceneSampler, lerp(screen, refracted, mask));
}

technique RefractioningMask
{
    pass Pass1
    {
        VertexShader = compile vs_2_0 VertexShaderFunction();
        PixelShader = compile ps_2_0 PixelShaderFunction();
    }
}
