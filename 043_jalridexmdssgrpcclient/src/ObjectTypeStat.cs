/*
 * Defines an enumeration with exactly two object kinds: File and Folder.
 */
namespace jalridex.mdss.grpc.client;

public enum ObjectTypeStat { File, Folder }
