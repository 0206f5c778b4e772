/*
 * Recycles ByteBuffers of one fixed size: GetNewBuffer reuses the oldest returned buffer or
 * allocates a new one, and ReturnToPool hands a buffer back.
 */
namespace Torviza.Networking {
    internal class ByteBufferPool {

        private int                             maxSize;
        private System.Collections.Generic.List<ByteBuffer> pool = 
                            new System.Collections.Generic.List<ByteBuffer>();


        public ByteBufferPool(int maxSize) {    this.maxSize = maxSize;     }



        public ByteBuffer GetNewBuffer() {
            ByteBuffer bb;
            if (0 < pool.Count) {
                bb = pool[0];
                pool.RemoveAt(0);
                // Returned buffers are reset here when they are reused, so ReturnToPool does not
                // need to clear them.
                bb.Reset();
            } else {
                bb = new ByteBuffer(maxSize);
            }
            return bb;
        }

        public void ReturnToPool(ByteBuffer byteBuffer) {   pool.Add(byteBuffer);   }
    }
}
