// Snell's law: the cube map looked up along the view ray refracted at the ball's surface, with
// HLSL's refract when UseHLSLRefraction is true, else with Snell's law written out.
float4x4 World;
float4x4 View;
float4x4 Projection;
float3 CameraPosition;
float IOR = 1.33f;
bool UseHLSLRefraction = false;

textureCUBE CubeMap;
samplerCUBE CubeMapSampler = sampler_state
{
    Texture = <CubeMap>;
    MinFilter = Linear;
    MagFilter = Linear;
    MipFilter = Linear;
    AddressU = Clamp;
    AddressV = Clamp;
};

struct VertexShaderInput
{
    float4 Position : POSITION0;
    float3 Normal : NORMAL0;
};

struct VertexShaderOutput
{
    float4 Position : POSITION0;
    float3 WorldPosition : TEXCOORD0;
    float3 Normal : TEXCOORD1;
};

VertexShaderOutput VertexShaderFunction(VertexShaderInput input)
{
    VertexShaderOutput output;
    float4 worldPosition = mul(input.Position, World);
    output.Position = mul(mul(worldPosition, View), Projection);
    output.WorldPosition = worldPosition.xyz;
    output.Normal = mul(input.Normal, (float3x3)World);
    return output;
}

float4 PixelShaderFunction(VertexShaderOutput input) : COLOR0
{
    float3 incident = normalize(input.WorldPosition - CameraPosition);
    float3 normal = normalize(input.Normal);
    float eta = 1.0f / IOR;
    float3 refracted;
    if (UseHLSLRefraction)
    {
        refracted = refract(incident, normal, eta);
    }
    else
    {
        // n1 sin(t1) = n2 sin(t2), from air (1) into the ball (IOR).
        float cosIncident = -dot(incident, normal);
        float k = 1.0f - eta * eta * (1.0f - cosIncident * cosIncident);
        refracted = k < 0 ? reflect(incident, normal) : eta * incident + (eta * cosIncident - sqrt(k)) * normal;
    }
    return texCUBE(CubeMapSampler, refracted);
}

technique SnellsLaw
{
    pass Pass1
    {
        VertexShader = compile vs_3_0 VertexShaderFunction();
        PixelShader = compile ps_3_0 PixelShaderFunction();
    }
}
