// Terrain: the base texture tiled TextureTiling times, blended with the R, G and B textures by the
// weight map's channels, lit by a directional light with a little specular toward the camera.
float4x4 World;
float4x4 View;
float4x4 Projection;
float TextureTiling = 1;
float3 LightDirection = float3(1, -1, 0);
float3 LightColor = float3(1, 1, 1);
float3 CameraPosition;

texture BaseTexture;
sampler BaseSampler = sampler_state
{
    Texture = <BaseTexture>;
    MinFilter = Anisotropic;
    MagFilter = Anisotropic;
    MipFilter = Linear;
    AddressU = Wrap;
    AddressV = Wrap;
};

texture RTexture;
sampler RSampler = sampler_state
{
    Texture = <RTexture>;
    MinFilter = Linear;
    MagFilter = Linear;
    MipFilter = Linear;
    AddressU = Wrap;
    AddressV = Wrap;
};

texture GTexture;
sampler GSampler = sampler_state
{
    Texture = <GTexture>;
    MinFilter = Linear;
    MagFilter = Linear;
    MipFilter = Linear;
    AddressU = Wrap;
    AddressV = Wrap;
};

texture BTexture;
sampler BSampler = sampler_state
{
    Texture = <BTexture>;
    MinFilter = Linear;
    MagFilter = Linear;
    MipFilter = Linear;
    AddressU = Wrap;
    AddressV = Wrap;
};

texture WeightMap;
sampler WeightSampler = sampler_state
{
    Texture = <WeightMap>;
    MinFilter = Linear;
    MagFilter = Linear;
    AddressU = Clamp;
    AddressV = Clamp;
};

struct VertexShaderInput
{
    float4 Position : POSITION0;
    float3 Normal : NORMAL0;
    float2 TexCoord : TEXCOORD0;
};

struct VertexShaderOutput
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
    float3 Normal : TEXCOORD1;
    float3 WorldPosition : TEXCOORD2;
};

VertexShaderOutput VertexShaderFunction(VertexShaderInput input)
{
    VertexShaderOutput output;
    float4 worldPosition = mul(input.Position, World);
    output.Position = mul(mul(worldPosition, View), Projection);
    output.TexCoord = input.TexCoord;
    output.Normal = mul(input.Normal, (float3x3)World);
    output.WorldPosition = worldPosition.xyz;
    return output;
}

float4 PixelShaderFunction(VertexShaderOutput input) : COLOR0
{
    float2 tiled = input.TexCoord * TextureTiling;
    float3 weights = tex2D(WeightSampler, input.TexCoord).rgb;
    float3 color = tex2D(BaseSampler, tiled).rgb * saturate(1 - weights.r - weights.g - weights.b)
        + tex2D(RSampler, tiled).rgb * weights.r
        + tex2D(GSampler, tiled).rgb * weights.g
        + tex2D(BSampler, tiled).rgb * weights.b;

    float3 normal = normalize(input.Normal);
    float3 toLight = -normalize(LightDirection);
    float3 toEye = normalize(CameraPosition - input.WorldPosition);
    float diffuse = saturate(dot(normal, toLight));
    float specular = pow(saturate(dot(reflect(-toLight, normal), toEye)), 32) * 0.2f;
    float3 light = 0.3f + LightColor * diffuse;
    return float4(color * light + LightColor * specular, 1);
}

technique Terrain
{
    pass Pass1
    {
        VertexShader = compile vs_3_0 VertexShaderFunction();
        PixelShader = compile ps_3_0 PixelShaderFunction();
    }
}
