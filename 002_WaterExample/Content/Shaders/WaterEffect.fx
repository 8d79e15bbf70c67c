// Water: the water colour mixed with the cube map reflected about a surface normal that the two
// scrolling wave maps give, tiled WaveMapScale times and as steep as WaveHeight.
float4x4 View;
float4x4 Projection;
float3 CameraPosition;
float4 WaterColor;
float WaveMapScale = 1;
float WaveHeight = 0;
float2 WaveMapOffset0;
float2 WaveMapOffset1;

texture WaveMap0;
sampler WaveMap0Sampler = sampler_state
{
    Texture = <WaveMap0>;
    MinFilter = Linear;
    MagFilter = Linear;
    MipFilter = Linear;
    AddressU = Wrap;
    AddressV = Wrap;
};

texture WaveMap1;
sampler WaveMap1Sampler = sampler_state
{
    Texture = <WaveMap1>;
    MinFilter = Linear;
    MagFilter = Linear;
    MipFilter = Linear;
    AddressU = Wrap;
    AddressV = Wrap;
};

textureCUBE CubeMap;
samplerCUBE CubeMapSampler = sampler_state
{
    Texture = <CubeMap>;
    MinFilter = Linear;
    MagFilter = Linear;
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
    float2 WaveCoord0 : TEXCOORD0;
    float2 WaveCoord1 : TEXCOORD1;
    float3 WorldPosition : TEXCOORD2;
};

VertexShaderOutput VertexShaderFunction(VertexShaderInput input)
{
    VertexShaderOutput output;
    output.Position = mul(mul(input.Position, View), Projection);
    output.WaveCoord0 = input.TexCoord * WaveMapScale + WaveMapOffset0;
    output.WaveCoord1 = input.TexCoord * WaveMapScale + WaveMapOffset1;
    output.WorldPosition = input.Position.xyz;
    return output;
}

float4 PixelShaderFunction(VertexShaderOutput input) : COLOR0
{
    // The wave maps hold tangent-space normals (z up); WaveHeight scales their slope.
    float3 wave = tex2D(WaveMap0Sampler, input.WaveCoord0).xyz * 2 - 1
                + tex2D(WaveMap1Sampler, input.WaveCoord1).xyz * 2 - 1;
    float3 normal = normalize(float3(wave.x * WaveHeight, 1, wave.y * WaveHeight));
    float3 incident = normalize(input.WorldPosition - CameraPosition);
    float3 reflection = texCUBE(CubeMapSampler, reflect(incident, normal)).rgb;
    float fresnel = saturate(1 - dot(-incident, normal));
    return float4(lerp(WaterColor.rgb, reflection, 0.5f + 0.5f * fresnel), WaterColor.a);
}

technique Water
{
    pass Pass1
    {
        VertexShader = compile vs_2_0 VertexShaderFunction();
        PixelShader = compile ps_2_0 PixelShaderFunction();
    }
}
